using System;

namespace taldario.PDFCreator.Setup.Shared.Interfaces
{
    public enum Architecture
    {
        Unknown,
        X86,
        X64
    }

    public interface IArchitectureHelper
    {
        Architecture GetArchitecture();
    }

    public interface IMachineInfoHelper
    {
        /// <summary>The installed PDF Architect version, null if none is installed.</summary>
        Version GetInstalledPdfArchitectVersion();
    }
}
