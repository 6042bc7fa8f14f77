/*
 * Manages a view's custom voice UI commands: adding string-keyed commands as one list, clearing
 * them all, and adding or removing bar commands by index.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface IVuiViewService
    {
        void AddAllCustomVuiCommands(List<KeyValuePair<string, ICommand>> viewCommands);

        void RemoveAllCustomVuiCommands();

        void RemoveCustomVuiBarCommandAt(int index);

        void AddCustomVuiBarCommandAt(int index, bool isPrimary);
    }
}
