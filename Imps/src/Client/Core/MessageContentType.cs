/*
 * Two body formats; TextPlain is 0, so it is the default value.
 */
namespace Imps.Client.Core
{
    public enum MessageContentType
    {
        TextPlain,
        HtmlFragment
    }
}
