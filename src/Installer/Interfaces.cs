/*
 * Declares the installer contracts the workflow calls: install checks, a very silent install path
 * that yields an ExitReason, printer installation, building setup arguments from UserInput, and a
 * setup runner that reports progress and the current action through events while RunInstall works.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using taldario.PDFCreator.Setup.GUI.Workflow;

namespace taldario.PDFCreator.Setup.GUI.Installer
{
    public interface IInstallCheckRunner
    {
        void InitializeInstallCheckData();
        void Run(UserInput userInput);
    }

    public interface IVerySilentInstaller
    {
        Task<ExitReason> Run(UserInput userInput);
    }

    public interface IPrinterInstaller
    {
        Task<bool> InstallOrUpdatePrinterIfRequired(string installDir, IEnumerable<string> missingPrinters);
    }

    public interface ISetupParamsHelper
    {
        string GetSetupArgs(UserInput userInput);
    }

    public interface ISetupRunner
    {
        void InitSetup();
        string VersionString { get; }
        string LogFile { get; }
        Task<InstallResult> RunInstall(UserInput userInput);
        event EventHandler<ProgressEventArgs> ProgressPercentageChanged;
        event EventHandler<string> CurrentActionChanged;
    }
}
