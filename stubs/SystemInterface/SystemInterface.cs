// Stand-in for the SystemInterface library: thin wrappers over System.Environment and System.Diagnostics.Process.
using System;
using System.Diagnostics;

namespace SystemInterface
{
    public interface IEnvironment
    {
        void Exit(int exitCode);
    }

    public class EnvironmentWrap : IEnvironment
    {
        public void Exit(int exitCode)
        {
            Environment.Exit(exitCode);
        }
    }
}

namespace SystemInterface.Diagnostics
{
    public interface IProcess : IDisposable
    {
        int ExitCode { get; }
        void WaitForExit();
    }

    public class ProcessWrap : IProcess
    {
        private readonly Process _process;

        public ProcessWrap(Process process)
        {
            _process = process;
        }

        public int ExitCode => _process.ExitCode;

        public void WaitForExit()
        {
            _process.WaitForExit();
        }

        public void Dispose()
        {
            _process.Dispose();
        }
    }
}
