using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Ionic.Zlib;

namespace AvaGlide.Gameplay
{
	/// <summary>
	/// Keeps one keyframe of the glider's transform every GHOST_INTERPOLATION_FRAMES frames and
	/// rebuilds the frames in between on playback. Compress stores the first position and rotation
	/// in full, then each later keyframe as a bit-packed fixed-point delta from the one before, and
	/// deflates the result.
	/// </summary>
	class GhostRecording
	{
		const int BITS_FOR_FRACTIONAL_PART = 10;
		const int BITS_FOR_ROTATION_FRACTIONAL_PART = 14;
		const int GHOST_INTERPOLATION_FRAMES = 8;

		List<Quaternion> rotations;
		List<Vector3> positions;

		int recordingFrameCount;
		int playbackFrameCount;

		Matrix playbackTransform = Matrix.Identity;
		public Matrix PlaybackTransform { get { return playbackTransform; } }
		public int Length { get { return positions.Count; } }

		public GhostRecording(float maxDuration)
		{
			// Assumes 30 recorded frames per second. For example, 60 seconds gives 1801 frames and
			// 1801 / 8 + 1 = 226 entries, which is used only as initial list capacity.
			int maxFrames = (int)(maxDuration * 30) + 1;
			int maxRecordedEntries = (maxFrames / GHOST_INTERPOLATION_FRAMES) + 1;

			Init(maxRecordedEntries);
		}

		public GhostRecording(int length)
		{
			Init(length);
		}

		void Init(int length)
		{
			rotations = new List<Quaternion>(length);
			positions = new List<Vector3>(length);

			recordingFrameCount = 0;
			playbackFrameCount = 0;
		}


		/// <summary>
		/// Reads the layout written by Compress: position block, then rotation block. Each block is
		/// the full first value, a width byte, an Int32 byte length, then packed deltas.
		/// </summary>
		public GhostRecording(byte[] compressedRecording)
		{
			// first unpack al the raw data
			byte[] rawData = DeflateStream.UncompressBuffer(compressedRecording);

			rotations = new List<Quaternion>();
			positions = new List<Vector3>();

			Vector3 lastPosition = Vector3.Zero;
			Quaternion lastRotation = Quaternion.Identity;

			using (MemoryStream m = new MemoryStream(rawData))
			{
				using (BinaryReader reader = new BinaryReader(m))
				{
					// read out the position data
					{
						// first position is always a vector3
						lastPosition.X = reader.ReadSingle();
						lastPosition.Y = reader.ReadSingle();
						lastPosition.Z = reader.ReadSingle();
						positions.Add(lastPosition);

						int fractionalBits = BITS_FOR_FRACTIONAL_PART;

						// read bits per compressed component
						int bitsPerCompressedComponent = reader.ReadByte();

						// use to work out the number of bits needead for the whole part of the positions
						int wholeBits = bitsPerCompressedComponent - (fractionalBits + 1);

						// read the buffer length
						int bufferLen = reader.ReadInt32();

						// read the buffer
						byte[] buffer = reader.ReadBytes(bufferLen);

						int byteIndex = 0;
						int bitOffset = 0;

						float fractMult = (float)Math.Pow(2, fractionalBits);

						while((byteIndex + (bitsPerCompressedComponent / 8)) < bufferLen)
						{
							Vector3 position = Vector3.Zero;

							// extract uncompressed values from buffer
							uint compressedX = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);
							uint compressedY = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);
							uint compressedZ = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);

							// decompress
							position.X = DecompressFloat(compressedX, wholeBits, fractionalBits, fractMult);
							position.Y = DecompressFloat(compressedY, wholeBits, fractionalBits, fractMult);
							position.Z = DecompressFloat(compressedZ, wholeBits, fractionalBits, fractMult);

							// add the position
							lastPosition += position;
							positions.Add(lastPosition);
						}
					}


					// read the rotation data
					{
						// first rotation is always a quat
						lastRotation.X = reader.ReadSingle();
						lastRotation.Y = reader.ReadSingle();
						lastRotation.Z = reader.ReadSingle();
						lastRotation.W = reader.ReadSingle();
						rotations.Add(lastRotation);

						int fractionalBits = BITS_FOR_ROTATION_FRACTIONAL_PART;

						// read bits per compressed component
						int bitsPerCompressedComponent = reader.ReadByte();

						// use to work out the number of bits needead for the whole part of the positions
						int wholeBits = bitsPerCompressedComponent - (fractionalBits + 1);
						
						// read the buffer length
						int bufferLen = reader.ReadInt32();

						// read the buffer
						byte[] buffer = reader.ReadBytes(bufferLen);

						int byteIndex = 0;
						int bitOffset = 0;

						float fractMult = (float)Math.Pow(2, fractionalBits);

						while((byteIndex + (bitsPerCompressedComponent / 8)) < bufferLen)
						{
							// Zero start so only the decoded deltas are added below.
							Quaternion quaternion = new Quaternion(Vector3.Zero, 0.0f);

							// extract uncompressed values from buffer
							uint compressedX = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);
							uint compressedY = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);
							uint compressedZ = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);
							uint compressedW = ExtractFromBuffer(buffer, bitsPerCompressedComponent, ref byteIndex, ref bitOffset);

							// decompress
							quaternion.X = DecompressFloat(compressedX, wholeBits, fractionalBits, fractMult);
							quaternion.Y = DecompressFloat(compressedY, wholeBits, fractionalBits, fractMult);
							quaternion.Z = DecompressFloat(compressedZ, wholeBits, fractionalBits, fractMult);
							quaternion.W = DecompressFloat(compressedW, wholeBits, fractionalBits, fractMult);

							// add the rotation
							lastRotation += quaternion;
							rotations.Add(lastRotation);
						}
					}
				}
			}

			recordingFrameCount = 0;
			playbackFrameCount = 0;
			CalculatePlaybackTransform();
		}

		public byte[] Compress()
		{
			// An empty recording has nothing to encode, so the caller gets null.
			if (rotations.Count <= 0) return null;

			int posBufferLen;
			int bitsPerPositionComponent;
			byte[] posBuffer = CompressPositions(out posBufferLen, out bitsPerPositionComponent);
		
			int rotBufferLen;
			int bitsPerRotationComponent;
			byte[] rotBuffer = CompressRotations(out rotBufferLen, out bitsPerRotationComponent);

			byte[] data = null;
		
			Vector3 firstPosition = positions[0];
			Quaternion firstRotation = rotations[0];

			 // prepare in uncompressed data array, with ...
			using (MemoryStream m = new MemoryStream(3 * 4 + 1 + sizeof(int) + posBufferLen + 4 * 4 + 1 + sizeof(int) + rotBufferLen))
			{
				using (BinaryWriter writer = new BinaryWriter(m))
				{
                    // the first full (uncompressed) position
                    writer.Write(firstPosition.X);
                    writer.Write(firstPosition.Y);
                    writer.Write(firstPosition.Z);

                    // the number of bits per the compressed components
                    writer.Write((Byte)bitsPerPositionComponent);

					// the length of the compressed positions buffer
					writer.Write(posBufferLen);

                    // the compressed positions buffer
                    writer.Write(posBuffer, 0, posBufferLen);

                    // the first full (uncompressed) rotation
                    writer.Write(firstRotation.X);
                    writer.Write(firstRotation.Y);
                    writer.Write(firstRotation.Z);
                    writer.Write(firstRotation.W);

                    // the number of bits per the compressed components
                    writer.Write((Byte)bitsPerRotationComponent);

					// the length of the compressed rotations buffer
					writer.Write(rotBufferLen);

                    // the compressed rotations buffer
                    writer.Write(rotBuffer, 0, rotBufferLen);

					writer.Flush();

					// GetBuffer returns the whole backing array. Its length matches the data only
					// because the capacity above is exact.
					data = m.GetBuffer();
				}
			}

			// and compress the whole array
			byte[] compressedRecording = DeflateStream.CompressBuffer(data);

			return compressedRecording;
		}

		private byte[] CompressRotations(out int rotBufferLen, out int bitsPerRotationComponent)
		{
			float largestComponent = 0;

			//
			// see how much 'shifting' we need to do to the data, and thus the required accurancy
			//
			Quaternion lastRotation = rotations[0];
			for (int i=1;i<rotations.Count;i++)
			{
				Quaternion rot = rotations[i];
				Quaternion diff = rot - lastRotation;

				largestComponent = Math.Max(largestComponent, Math.Abs(diff.X));
				largestComponent = Math.Max(largestComponent, Math.Abs(diff.Y));
				largestComponent = Math.Max(largestComponent, Math.Abs(diff.Z));
				largestComponent = Math.Max(largestComponent, Math.Abs(diff.W));

				lastRotation = rot;
			}
			// Only the whole part of the largest delta decides the whole-bit count. For example,
			// 5.3 becomes 5, which halves to 2, 1, 0 for 3 bits, so 3 + 14 + 1 = 18 bits per
			// component.
			int integerComponent = (int)largestComponent;

			// got to the next power of 2 with of the largestComponent
			int powerOf2 = 0;
			int remainingComponent = integerComponent;
			while (remainingComponent > 0)
			{
				remainingComponent /= 2;
				powerOf2++;
			}

			int bitsOfFraction =  BITS_FOR_ROTATION_FRACTIONAL_PART;
			bitsPerRotationComponent = powerOf2 + bitsOfFraction + 1;		// +1 for the sign bit

			// prepares the buffer where the optimised data is stored
			int bufferSize = (bitsPerRotationComponent * 4 * (rotations.Count - 1)/8) + 1;  // + 1 in case the total isn't a multiple of 8
			byte[] rotBuffer = new byte[bufferSize];
			// AddToBuffer ORs bits in, so every byte must start at zero.
			for (int i = 0; i < bufferSize; i++) rotBuffer[i] = 0;

			int bitOffset = 0;
			int byteIndex = 0;

			//
			// now shift all the values by the parsed amount, and save
			//
			
			lastRotation = rotations[0];
			float fractMult = (float)Math.Pow(2, bitsOfFraction);
			// Each delta is encoded with the quantisation error left over from earlier frames.
			// This keeps the decoded running sum within one quantum of the real value instead of
			// drifting.
			Quaternion errorQuaternion = new Quaternion(0,0,0,0); // accumulative error in the rotations - for error compensation

			for (int i=1;i<rotations.Count;i++)
			{
				Quaternion rot = rotations[i];
				Quaternion diff = rot - lastRotation;

				uint compressedX = CompressFloat(diff.X + errorQuaternion.X, powerOf2, bitsOfFraction, fractMult);
				uint compressedY = CompressFloat(diff.Y + errorQuaternion.Y, powerOf2, bitsOfFraction, fractMult);
				uint compressedZ = CompressFloat(diff.Z + errorQuaternion.Z, powerOf2, bitsOfFraction, fractMult);
				uint compressedW = CompressFloat(diff.W + errorQuaternion.W, powerOf2, bitsOfFraction, fractMult);

				// the quantisation error for this frame at this point
				float errorX = DecompressFloat(compressedX, powerOf2, bitsOfFraction, fractMult);
				float errorY = DecompressFloat(compressedY, powerOf2, bitsOfFraction, fractMult);
				float errorZ = DecompressFloat(compressedZ, powerOf2, bitsOfFraction, fractMult);
				float errorW = DecompressFloat(compressedW, powerOf2, bitsOfFraction, fractMult);

				errorQuaternion.X += diff.X - errorX;
				errorQuaternion.Y += diff.Y - errorY;
				errorQuaternion.Z += diff.Z - errorZ;
				errorQuaternion.W += diff.W - errorW;

				AddToBuffer(rotBuffer, compressedX, bitsPerRotationComponent, ref byteIndex, ref bitOffset);
				AddToBuffer(rotBuffer, compressedY, bitsPerRotationComponent, ref byteIndex, ref bitOffset);
				AddToBuffer(rotBuffer, compressedZ, bitsPerRotationComponent, ref byteIndex, ref bitOffset);
				AddToBuffer(rotBuffer, compressedW, bitsPerRotationComponent, ref byteIndex, ref bitOffset);

				lastRotation = rot;
			}

			// +1 counts the partly filled byte that byteIndex points at.
			rotBufferLen = byteIndex + 1;
			return rotBuffer;
		}

		private byte[] CompressPositions(out int posBufferLen, out int bitsPerPositionComponent)
		{
			float largestComponent = 0;

			//
			// see how much 'shifting' we need to do to the data, and thus the required accurancy
			//
			Vector3 lastPosition = positions[0];
			// Same sizing pass as for rotations, over three components.
			for (int i=1;i<positions.Count;i++)
			{
				Vector3 position = positions[i];
				Vector3 diff = position - lastPosition;

				largestComponent = Math.Max(largestComponent, Math.Abs(diff.X));
				largestComponent = Math.Max(largestComponent, Math.Abs(diff.Y));
				largestComponent = Math.Max(largestComponent, Math.Abs(diff.Z));

				lastPosition = position;
			}
			int integerComponent = (int)largestComponent;

			// got to the next power of 2 with of the largestComponent
			int powerOf2 = 0;
			int remainingComponent = integerComponent;
			while (remainingComponent > 0)
			{
				remainingComponent /= 2;
				powerOf2++;
			}

			int bitsOfFraction =  BITS_FOR_FRACTIONAL_PART;
			bitsPerPositionComponent = powerOf2 + bitsOfFraction + 1;		// +1 for the sign bit

			// prepares the buffer where the optimised data is stored
			int bufferSize = (bitsPerPositionComponent * 3 * (positions.Count - 1)/8) + 1;  // + 1 in case the total isn't a multiple of 8
			byte[] posBuffer = new byte[bufferSize];
			for (int i = 0; i < bufferSize; i++) posBuffer[i] = 0;

			int bitOffset = 0;
			int byteIndex = 0;

			//
			// now shift all the values by the parsed amount, and save
			//
			lastPosition = positions[0];
			float fractMult = (float)Math.Pow(2, bitsOfFraction);
			// Same error feedback as the rotations, so the replayed path does not drift away from
			// the flown one.
			Vector3 errorOffset = Vector3.Zero; // accumulative error of the positions - used for error correction
			
			for (int i=1;i<positions.Count;i++)
			{
				Vector3 position = positions[i];
				Vector3 diff = position - lastPosition;

				uint compressedX = CompressFloat(diff.X + errorOffset.X, powerOf2, bitsOfFraction, fractMult);
				uint compressedY = CompressFloat(diff.Y + errorOffset.Y, powerOf2, bitsOfFraction, fractMult);
				uint compressedZ = CompressFloat(diff.Z + errorOffset.Z, powerOf2, bitsOfFraction, fractMult);

				// the quantisation error for this frame at this point
				float errorX = DecompressFloat(compressedX, powerOf2, bitsOfFraction, fractMult);
				float errorY = DecompressFloat(compressedY, powerOf2, bitsOfFraction, fractMult);
				float errorZ = DecompressFloat(compressedZ, powerOf2, bitsOfFraction, fractMult);

				errorOffset.X += diff.X - errorX;
				errorOffset.Y += diff.Y - errorY;
				errorOffset.Z += diff.Z - errorZ;

				AddToBuffer(posBuffer, compressedX, bitsPerPositionComponent, ref byteIndex, ref bitOffset);
				AddToBuffer(posBuffer, compressedY, bitsPerPositionComponent, ref byteIndex, ref bitOffset);
				AddToBuffer(posBuffer, compressedZ, bitsPerPositionComponent, ref byteIndex, ref bitOffset);

				lastPosition = position;
			}

			// +1 counts the partly filled byte that byteIndex points at.
			posBufferLen = byteIndex + 1;
			return posBuffer;
		}

		/// <summary>
		/// Sign-magnitude fixed point, with the fraction truncated toward zero. For example, -1.3
		/// with 2 whole bits and 10 fractional bits gives sign bit 12 set, whole part 1 &lt;&lt;
		/// 10, and fraction 307.
		/// </summary>
		private uint CompressFloat(float value, int bitsForWholePart, int bitsForFractionalPart, float fractMult)
		{
			uint compressed = 0;
			if (value < 0)
			{
				compressed |= (uint)1 << (bitsForWholePart+bitsForFractionalPart);	// add the sign bit at the top of the whole part
				value = -value;
			}

			uint wholeValue = (uint)value;
			value -= (float)wholeValue;
			uint fractionalValue = (uint)(value * fractMult);

			compressed |= wholeValue << bitsForFractionalPart;
			compressed |= fractionalValue;
			
			return compressed;
		}

		private float DecompressFloat(uint compressed, int bitsForWholePart, int bitsForFractionalPart, float fractMult)
		{
			float value = 0;
			// +1 for the sign bit at the top of the value.
			int bitsForValue = bitsForWholePart + bitsForFractionalPart + 1;
			int rightShift = 32 - bitsForValue;

			uint fractionalValue = compressed;
			fractionalValue <<= rightShift+1;		// clears out the sign bit and whole part
			fractionalValue >>= rightShift+1;

			// The whole part sits above the fractional bits.
			uint wholeValue = fractionalValue >> bitsForFractionalPart;
			// Shifting out everything above the fractional bits leaves only the fraction.
			uint justWholeValue = fractionalValue << (rightShift+bitsForWholePart+1);
			justWholeValue >>= (rightShift+bitsForWholePart+1);

			value = (float)justWholeValue / fractMult;
			value += wholeValue;

			bool isNegative = (compressed >> (bitsForValue - 1)) != 0;
			if (isNegative)
			{
				value = -value;
			}

			return value;
		}

		/// <summary>
		/// Packs the low bitsOfValue bits most significant bit first, continuing from bitOffset
		/// within buffer[byteIndex]. The buffer must be zeroed and large enough.
		/// </summary>
		private void AddToBuffer(byte[] buffer, uint value, int bitsOfValue, ref int byteIndex, ref int bitOffset)
		{
			int copiedBits = 0;
			int bitsLeft = bitsOfValue;
			while (copiedBits < bitsOfValue)
			{
				int remainingBits = 8 - bitOffset;

				uint shiftedValue = value;
				int copiedBitsThisTime = 0;
				// The value ends inside the current byte, so it is shifted up to sit just after
				// the bits already used.
				if (remainingBits > bitsLeft)
				{
					shiftedValue <<= (8 - bitsLeft);
					copiedBitsThisTime = bitsLeft;
				}
				else
				{
					// Only the top bits that fit go into this byte, and the rest go into the next
					// one.
					shiftedValue >>= (bitsLeft - remainingBits);
					copiedBitsThisTime = remainingBits;
				}
				shiftedValue &= 0x000000FF;			// remove any junk from the top word

				byte addByte = (byte)shiftedValue;

				copiedBits += copiedBitsThisTime;
				bitsLeft -= copiedBitsThisTime;

				buffer[byteIndex] |= addByte;

				bitOffset += copiedBitsThisTime;
				while (bitOffset >= 8)
				{
					bitOffset -= 8;
					byteIndex += 1;
				}
			}
		}

		/// <summary>
		/// Mirror of AddToBuffer: reads bitsOfValue bits most significant bit first and advances
		/// the same cursor.
		/// </summary>
		private uint ExtractFromBuffer(byte[] buffer, int bitsOfValue, ref int byteIndex, ref int bitOffset)
		{
			uint value = 0;

			int bitsCopied = 0;
			int bitsLeft = bitsOfValue;
			while (bitsCopied < bitsOfValue)
			{
				byte currentByte = buffer[byteIndex];
				int remainingBits = 8 - bitOffset;
				int bitsCopiedThisTime = 0;

				if (bitOffset > 0)
				{
					// Drops the bits already consumed from this byte.
					currentByte <<= bitOffset;
					currentByte >>= bitOffset;
				}

				uint byteValue = currentByte;
				if (remainingBits > bitsLeft)
				{
					byteValue >>= remainingBits - bitsLeft;
					bitsCopiedThisTime = bitsLeft;
				}
				else
				{
					byteValue <<= bitsLeft - remainingBits;
					bitsCopiedThisTime = remainingBits;
				}

				value |= byteValue;

				bitsLeft -= bitsCopiedThisTime;
				bitOffset += bitsCopiedThisTime;
				while (bitOffset >= 8)
				{
					bitOffset -= 8;
					byteIndex += 1;
				}

				bitsCopied += bitsCopiedThisTime;
			}

			return value;
		}

		public void Add(Matrix transform)
		{
			// Only every GHOST_INTERPOLATION_FRAMES-th call is stored, starting with the first.
			// The scale from the decomposition is discarded.
			if ((recordingFrameCount % GHOST_INTERPOLATION_FRAMES) == 0)
			{ 
				Quaternion rotation;
				Vector3 position, scale;
				transform.Decompose(out scale, out rotation, out position);

				rotations.Add(rotation);
				positions.Add(position);
			}

			recordingFrameCount++;
		}

		public Matrix GetTransform(int index)
		{
			// Playback is always drawn at scale 4, whatever scale was recorded.
			Matrix transform = Matrix.CreateScale(4.0f) * Matrix.CreateFromQuaternion(rotations[index]);
			transform.Translation = positions[index];
			return transform;
		}

		public void InitialisePlayBack()
		{
			playbackFrameCount = 0;
			CalculatePlaybackTransform();
		}

		public void AdvancePlayback()
		{
			playbackFrameCount++;
			CalculatePlaybackTransform();
		}

		void CalculatePlaybackTransform()
		{
			// For example, frame 13 gives keyframe 1 with t = 5 / 8 = 0.625 towards keyframe 2.
			int index = playbackFrameCount / GHOST_INTERPOLATION_FRAMES;
			int nextIndex = index + 1;
			float t = (playbackFrameCount % GHOST_INTERPOLATION_FRAMES);
			t /= (float)GHOST_INTERPOLATION_FRAMES;

			// Past the end, the ghost holds at the last keyframe.
			if (index >= rotations.Count)
			{
				t = 0.0f;
				index = rotations.Count - 1;
			}

			if (nextIndex >= rotations.Count) nextIndex = rotations.Count - 1;

			// On an exact keyframe the stored transform is used without interpolating.
			if (t == 0.0f)
			{
				playbackTransform = GetTransform(index);
				return;
			}

			Quaternion rot1 = rotations[index];
			Quaternion rot2 = rotations[nextIndex];
			Quaternion currentRotation = Quaternion.Slerp(rot1, rot2, t);
			
			Vector3 pos1 = positions[index];
			Vector3 pos2 = positions[nextIndex];
			Vector3 currentPosition = Vector3.Lerp(pos1, pos2, t);
			
			playbackTransform = Matrix.CreateScale(4.0f) * Matrix.CreateFromQuaternion(currentRotation);
			playbackTransform.Translation = currentPosition;
		}

		public void Clear()
		{
			recordingFrameCount = 0;
			playbackFrameCount = 0;
			rotations.Clear();
			positions.Clear();
		}
	}
}
