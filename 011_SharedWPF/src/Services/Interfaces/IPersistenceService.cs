/*
 * Contract for saving and restoring UI layout under the root directory given to Init. It covers
 * per-window state, the whole workspace, and last-user details kept in a directory the caller
 * supplies. RestoreWorkspace reopens windows through an IWindowService and reports success.
 */
using System.Windows;
using Shared.WPF.Data;

namespace Shared.WPF.Services.Interfaces
{
    public interface IPersistenceService
    {
        void Init(string rootPersistenceDirPath);
        void SaveWindowPersistence(Window window);
        void SaveWorkSpace();
        bool RestoreWorkspace(IWindowService windowService);
        void RestoreWindowPersistence(Window window);
        void DeleteWindowPersistence(Window window);
        void CleanWorkspace();
        void SaveLastUserDetails(LastUserDetails user, string lastUserDetailsDirPath);
        LastUserDetails GetLastUserDetails(string lastUserDetailsDirPath);
    }
}
