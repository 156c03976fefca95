/*
 * Declares the SES connection settings, which add nothing to ConfigConstruct.
 */
namespace BelveNex.Plugins.Amazon.Constructs.SES
{
    public class SESConfigConstruct : ConfigConstruct { }
}
