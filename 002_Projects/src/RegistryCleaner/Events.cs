/*
 * Declares the callback signatures for scanning, cleaning and restoring progress: which scanner,
 * registry key or path is current, whether each job is working, and when each job completes.
 */
using Common;

namespace RegistryCleaner
{
    public delegate void ScaningScanerChangedDelegate(ScanersEnum CurrentWorkingScaner);

    public delegate void CleaningRegKeyChangedDelegate(string KeyPath);

    public delegate void RestoringRegKeyChangedDelegate(string KeyPath);

    public delegate void ScaningPathChangedDelegate(string Path);

    public delegate void ScaningComplitedDelegate();

    public delegate void ScaningStateChangedDelegate(bool IsOnWorkingState);

    public delegate void CleaningStateChangedDelegate(bool IsOnWorkingState);

    public delegate void RestoringStateChangedDelegate(bool IsOnWorkingState);

    public delegate void CleaningComplitedDelegate();

    public delegate void RestoringComplitedDelegate();
}
