/*
 * Names the CxButton presets, with None for buttons built without a preset.
 */
namespace CxControls
{
    public enum CxButtons
    {
        None,
        ArrowLeft,
        ArrowRight,
        ArrowUp,
        ArrowDown,
        New,
        Edit,
        Save,
        Cancel,
        Delete,
        OK,
        Yes,
        No,
    }
}
