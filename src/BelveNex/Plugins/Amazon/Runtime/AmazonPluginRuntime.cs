/*
 * Declares an empty COM-visible runtime class, tied to AmazonPlugin by the Plugin attribute, that
 * takes all its behavior from AmRuntime.
 */
using System;
using System.Runtime.InteropServices;
using BelveNex.Plugins.Runtime;

namespace BelveNex.Plugins.Amazon.Runtime
{
    [Guid("C1B4381E-CDEF-423E-B43C-1F77B04773A3")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Plugin(DefinedBy = typeof(AmazonPlugin))]
    public class AmazonPluginRuntime : AmRuntime
    {

    }
}
