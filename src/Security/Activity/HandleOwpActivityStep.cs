/*
 * Names the activity's steps, None being the enum's default zero value.
 */
namespace Security.Activity
{
    public enum HandleOwpActivityStep
    {
        None,
        HandleOwp,
        OwpPasswordError,
        ConnectDevice,
    }
}
