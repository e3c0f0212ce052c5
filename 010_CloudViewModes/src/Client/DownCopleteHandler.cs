/*
 * Declares a parameterless, no-result callback type.
 */
namespace Cloud.ViewModes.Client
{
    public delegate void UpLoadComplete();
}
