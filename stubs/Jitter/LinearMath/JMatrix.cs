// Stands in for Jitter Physics 1 (Jitter.LinearMath.JMatrix) over Jitter2 2.13.0: a 3x3 matrix in
// the row-vector convention of XNA, so a body orientation holds the body's X, Y and Z axes in its
// three rows (M11..M13, M21..M23, M31..M33). Jitter2 keeps the axes in columns; see Jitter2Conversion.

namespace Jitter.LinearMath
{
    /// <summary>
    /// A 3x3 matrix with mutable elements.
    /// </summary>
    public struct JMatrix
    {
        #region Fields
        /// <summary>Row 1, column 1.</summary>
        public float M11;
        /// <summary>Row 1, column 2.</summary>
        public float M12;
        /// <summary>Row 1, column 3.</summary>
        public float M13;
        /// <summary>Row 2, column 1.</summary>
        public float M21;
        /// <summary>Row 2, column 2.</summary>
        public float M22;
        /// <summary>Row 2, column 3.</summary>
        public float M23;
        /// <summary>Row 3, column 1.</summary>
        public float M31;
        /// <summary>Row 3, column 2.</summary>
        public float M32;
        /// <summary>Row 3, column 3.</summary>
        public float M33;

        /// <summary>The identity matrix.</summary>
        public static readonly JMatrix Identity = new JMatrix { M11 = 1.0f, M22 = 1.0f, M33 = 1.0f };
        #endregion
    }
}
