/*
 * Declares a contract for types that load a value from a registry key.
 */
using Microsoft.Win32;

namespace InstallerLogic {
  interface IValueReader {
    void loadValue(RegistryKey regKey);
  }
}
