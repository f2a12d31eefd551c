/*
 * Gives an object a settable Guid as its identity.
 */
using System;

namespace NextDesignerConnector.Interfaces
{
    public interface ISelectable
    {
        Guid Guid { get; set; }
    }
}
