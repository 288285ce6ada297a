using System;
using System.Collections.Generic;

namespace Fentato.Engine
{
    /// <summary>
    /// A utility  class to be added to an Object Pool class to create thread safe data structure for its internal pool
    /// </summary>
    /// <typeparam name="T">The type of object to pool</typeparam>
    public class ResourcePool<T> 
    {
        /// <summary>
        /// All access locks on this private stack, so one pool can be shared between threads.
        /// </summary>
        private System.Collections.Generic.Stack<T> stack;

        public ResourcePool()
        {
            this.stack = new Stack<T>();
        }

        public ResourcePool(int initialCapacity)
        {
            this.stack= new Stack<T>();
            lock (this.stack)
            {
                for (int i = 0; i < initialCapacity; i++)
                {
                    // Activator.CreateInstance<T> needs a public parameterless constructor or a
                    // value type, otherwise creating an item fails.
                    T item = Activator.CreateInstance<T>();
                    this.stack.Push(item);
                }
            }
        }

        /// <summary>
        ///Clears the Object pool
        /// </summary>
        public void ResetResourcePool()
        {
            lock (this.stack)
            {
                // Objects already handed out are not tracked, so they can still be given back
                // after a reset.
                this.stack.Clear();
            }
        }

        /// <summary>
        /// Returns the object to the object pool to be used again
        /// </summary>
        /// <param name="obj">The object to store and use later</param>
        public void GiveBack(T obj)
        {
            // There is no duplicate check: giving the same object back twice lets two callers
            // receive it.
            lock (this.stack)
            {
                this.stack.Push(obj);
            }
        }

        /// <summary>
        /// Requests a new object from the pool
        /// </summary>
        /// <returns>An object from the pool</returns>
        public T GetNew()
        {
            T obj;

            lock (this.stack)
            {
                // An empty pool creates a fresh object instead of blocking. The stack only grows
                // through GiveBack.
                if (this.stack.Count == 0)
                {
                    obj = Activator.CreateInstance<T>();
                    stack.Push(obj);
                }

                obj = this.stack.Pop();
            }
            return obj;
        }

    }
}
