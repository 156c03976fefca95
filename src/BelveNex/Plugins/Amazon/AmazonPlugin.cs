using System.ComponentModel;

namespace BelveNex.Plugins.Amazon
{
    /// <summary>
    /// The plug-in's definition, named by AmazonPluginRuntime's Plugin attribute.
    /// </summary>
    [DisplayName("Amazon Web Services")]
    public class AmazonPlugin
    {
    }

    /// <summary>
    /// Where a step takes its connection from. The services name the two modes differently, so the
    /// names for the stored session share one value and the names for the step's own keys another.
    /// </summary>
    public enum Provider
    {
        Session = 0,
        Connection = 0,
        BelveNex = 0,
        Custom = 1,
        Local = 1,
        CustomAWSCredentials = 1,
        Amazon = 1
    }
}
