using System.Collections.Generic;

namespace ProjectConstants
{
    public class Feature
    {
        public Feature(string name)
        {
            Name = name;
        }

        /// <summary>The feature's name in the package, the /Components argument and the statistics.</summary>
        public string Name { get; }
    }

    public static class FeatureConstants
    {
        public static Feature PdfArchitect { get; } = new Feature("PdfArchitect");
        public static Feature HotFolder { get; } = new Feature("HotFolder");
        public static Feature Images2PDF { get; } = new Feature("Images2PDF");
    }

    public class MutexName
    {
        public MutexName(string mutex, string displayName)
        {
            Mutex = mutex;
            DisplayName = displayName;
        }

        public string Mutex { get; }
        public string DisplayName { get; }
    }

    /// <summary>Mutexes held by programs that must not run during the setup.</summary>
    public static class MutexNames
    {
        public static MutexName PdfCreator { get; } = new MutexName("PDFCreator-4b1d6e2a-7c3f-4e8b-a9d0-5f2c8e1b3a67", "PDFCreator");
        public static MutexName PdfCreatorStandby { get; } = new MutexName("PDFCreator-Standby-4b1d6e2a-7c3f-4e8b-a9d0-5f2c8e1b3a67", "PDFCreator");
        public static MutexName Msi { get; } = new MutexName(@"Global\_MSIExecute", "Windows Installer");

        public static IEnumerable<MutexName> KnownProgramMutex { get; } = new[] { PdfCreator, PdfCreatorStandby, Msi };
    }

    public static class WindowsInformation
    {
        /// <summary>Full registry path (usable with Registry.GetValue/SetValue) of the product's machine settings.</summary>
        public const string RegkeyHklmPDFCreator = @"HKEY_LOCAL_MACHINE\SOFTWARE\taldario\PDFCreator";
    }
}
