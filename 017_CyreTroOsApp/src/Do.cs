using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A class to put small, simple things (assertions, sanity checks, utility methods) that you
    /// might not want to go inside your real business logic. Static class, so you will find it difficult to mock, but that's fine.
    /// </summary>
    public static class Do
    {
        /// <summary>
        /// Always fails.
        /// </summary>
        public static void Assert()
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Always fails with a message associated with the failure.
        /// </summary>
        public static void Assert(String aMessage)
        {
            throw new InvalidOperationException(aMessage);
        }

        /// <summary>
        /// Fails if the value is false.
        /// </summary>
        public static void Assert(bool aValue)
        {
            if (!aValue)
            {
                Assert();
            }
        }

        /// <summary>
        /// Fails with a message if the value is false.
        /// </summary>
        public static void Assert(bool aValue, String aMessage)
        {
            if (!aValue)
            {
                Assert(aMessage);
            }
        }


        /// <summary>
        /// A debug assert; does nothing.
        /// </summary>
        public static void DebugAssert(bool aValue, string aMessage)
        {

        }


        /// <summary>
        /// A debug assert; does nothing.
        /// </summary>
        public static void DebugAssert(string aMessage)
        {

        }


        /// <summary>
        /// Asserts that the given action throws nothing.
        /// </summary>
        public static void AssertThrowsNothing(Action aAction)
        {
            try
            {
                aAction();
            }
            catch (Exception)
            {
                Assert();
            }
        }

        /// <summary>
        /// Every action runs even when earlier ones throw. All failures are then raised together as
        /// one AggregateException, and nothing is thrown if all succeed.
        /// </summary>
        public static void Run(params Action[] aActions)
        {
            List<Exception> list = new List<Exception>();
            foreach (Action aAction in aActions)
            {
                try
                {
                    aAction();
                }
                catch (Exception e)
                {
                    list.Add(e);
                }
            }
            if (list.Any())
            {
                throw new AggregateException(list);
            }
        }
    }
}
