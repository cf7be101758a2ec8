/*
 * Exposes the settable list of controls offered for layout customization.
 */
using System.Collections.Generic;

namespace Client.UI.Data
{
    public interface ISupportLayoutCustomization
    {
        List<CustomFixFieldModel> AvailableControls { get; set; }
    }
}
