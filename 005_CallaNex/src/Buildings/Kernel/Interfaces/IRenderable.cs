/*
 * Contract for objects that yield an Element, a colour and string key-value data.
 */
using NextDesignerGeometry.Extensions;
using System.Collections.Generic;
using System.Drawing;

namespace CallaNex.Buildings.Kernel.Interfaces
{
    public interface IRenderable
    {
        Element ToElement();
        Color GetColor();
        Dictionary<string, string> GetData();
    }
}
