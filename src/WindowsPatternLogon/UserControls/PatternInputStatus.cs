/*
 * Lists three input states, with Normal as the zero default.
 */
namespace WindowsPatternLogon.UserControls
{
    public enum PatternInputStatus
    {
        Normal = 0,
        Touch,
        Error,
    }
}
