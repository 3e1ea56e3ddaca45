/*
 * Throws an exception of a caller-chosen type when a boolean condition does not hold, giving
 * argument checks a one-line form. Every public overload funnels into Check, which compares the
 * condition against the expected value. On a mismatch, Check builds the exception by reflection
 * through its single-string constructor. Overloads without a type argument use AssertionViolated.
 * Format overloads run String.Format before the condition is tested, so the message is built even
 * when the check passes.
 */
using System;
using System.Reflection;

namespace TALVITOR.Utilities
{
    public static class Assert
    {
        #region Private method
        /// <summary>
        /// The exception is built only on a mismatch, and T needs a public constructor taking one
        /// string, which receives the message. For example, IsFalse with condition true passes
        /// expected false, so the values differ and the exception is thrown.
        /// </summary>
        static void Check<T>(bool expected, bool condition, string message) where T : Exception
        {
            if (condition != expected)
            {
                ConstructorInfo ctor = typeof(T).GetConstructor(new Type[] { typeof(string) });
                Exception ex = ctor.Invoke(new object[] { message }) as Exception;
                throw ex;
            }
        }
        #endregion

        #region Public Methods
        public static void IsTrue<T>(bool condition, string message) where T : Exception
        {
            Check<T>(true, condition, message);
        }


        public static void IsTrue(bool condition, string message)
        {
            IsTrue<AssertionViolated>(condition, message);
        }


        public static void IsTrue(bool condition, string format, params object[] args)
        {
            IsTrue<AssertionViolated>(condition, String.Format(format, args));
        }

        public static void IsTrue<T>(bool condition, string format, params object[] args) where T : Exception
        {
            IsTrue<T>(condition, String.Format(format, args));
        }

        public static void IsFalse<T>(bool condition, string message) where T : Exception
        {
            Check<T>(false, condition, message);
        }

        public static void IsFalse(bool condition, string message)
        {
            IsFalse<AssertionViolated>(condition, message);
        }

        public static void IsFalse(bool condition, string format, params object[] args)
        {
            IsFalse<AssertionViolated>(condition, String.Format(format, args));
        }

        public static void IsFalse<T>(bool condition, string format, params object[] args) where T : Exception
        {
            IsFalse<T>(condition, String.Format(format, args));
        }
        #endregion
    }
}
