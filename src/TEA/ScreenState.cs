/*
 * Names four screen states, TransitionOn, Active, TransitionOff and Hidden, valued zero to three.
 */
namespace TEA
{
    public enum ScreenState
    {
        TransitionOn = 0,
        Active = 1,
        TransitionOff = 2,
        Hidden = 3,
    }
}
