/*
 * Two values, In and Out, naming the direction of a fade.
 */
namespace FrontEnd.DWU
{
    public enum FadeDirection { In, Out }
}
