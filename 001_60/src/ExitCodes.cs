/*
 * Numeric exit codes used by the detector. The first group labels per-bitness and overall results
 * in Detect60, and the second marks registry and shutdown failures.
 */
namespace _60
{
    static class ExitCodes
    {
        #region Registry deter codes
        public static int NoDotNet86Installed = 68;
        public static int NoDotNet64Installed = 46;

        public static int SomeThingIsWrong =  911;
        public static int Desktops86and64Wrong = 8664;
        public static int DotnetNonZero = 60;
        public static int DotNetExceptions = 61;

        public static int AllGood = 0;
        public static int AllGoodx64 = 64;
        public static int AllGoodx86 = 86;
        #endregion

        #region Run-time codes
        public static int RegistryFailure = -2;
        public static int ShutdownError = -1;
        #endregion


    }
}
