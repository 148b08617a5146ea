/*
 * Holds shared constants: four consecutive rotation codes from 0 to 3, a size value, and string
 * names for a run registry entry, a task and an autorun command-line argument.
 */
namespace AutoRotateScreen
{
    class Constants
    {
        public const int RotateDefault = 0;
        public const int Rotate90 = 1;
        public const int Rotate180 = 2;
        public const int Rotate270 = 3;
        public const int nSize = 5;

        public const string RunRegistryItem = "AlwaysAware Auto Rotate Screen";
        public const string ARSTaskName = "AlwaysAware Auto Rotate Screen";
        public const string AutoRunArgument = "/AUTORUN";
    }
}
