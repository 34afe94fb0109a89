/*
 * Contract for settings tabs told which views were removed and added.
 */
using System.Collections;
using System.Collections.Generic;

namespace Velbelor.Client.Interface.ViewModels.Settings
{
    internal interface ISettingsTabViewModel
    {
        void OnTabItemChanged(IList removedViews, IList addedViews);
    }
}
