/*
 * Contract for saving and restoring tab workspace state under a root directory.
 */
using Shared.WPF.Data;

namespace Shared.WPF.Services.Interfaces;

public interface ITabsPersistenceService
{
    void Init(string rootPersistenceDirPath);

    void SaveWorkSpace();

    bool RestoreWorkSpace();
}
