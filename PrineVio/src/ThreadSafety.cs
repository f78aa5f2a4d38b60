/*
 * Wraps a value behind a per-instance lock object, so calls to Value, Val and ThreadSafelyDo never
 * overlap. ThreadSafeBoolean fixes the type to bool, with false as its default.
 */
using System;

namespace PrineVio
{
    public class GenericThreadSafeObject<T>
    {
        public delegate void SafelyCallableMethod(ref T Element);

        protected T Element;
        protected Object Locker;

        /* ALIASES */
        public T Val { get { return Value(); } set { Value(value); } }

        public GenericThreadSafeObject(T InitialValue)
        {
            this.Element = InitialValue;
            this.Locker = new Object();
        }

        public void Value(T Value)
        {
            lock (Locker)
            {
                Element = Value;
            }
        }

        public T Value()
        {
            lock (Locker)
            {
                return Element;
            }
        }

        /// <summary>
        /// The delegate gets Element by ref and runs with the lock held for the whole call, so a
        /// read-modify-write such as toggling a flag is done as one step.
        /// </summary>
        public void ThreadSafelyDo(SafelyCallableMethod SafelyCalledMethod)
        {
            lock (Locker)
            {
                SafelyCalledMethod(ref Element);
            }
        }
    }

    public class ThreadSafeBoolean : GenericThreadSafeObject<Boolean>
    {
        public ThreadSafeBoolean() : base(false) { }
        public ThreadSafeBoolean(bool InitialValue) : base(InitialValue) { }
        public void False() { Value(false); }
        public void True() { Value(true); }
    }
}
