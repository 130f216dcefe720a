/*
 * Lazily created singleton whose private constructor resets the shared static Enable flag to
 * false; it holds no other state.
 */
using System.Windows;

namespace PRIROLOR.Model
{
    class Signature
    {
        private static Signature instance;
        public static Signature GetInstance()
        {
            if (instance == null)
            {
                instance = new Signature();
            }
            return instance;
        }

        private Signature()
        {
            Signature.Enable = false;
        }

        public static bool Enable { get; set; }
    }
}
