/*
 * The kinds of emoji a dialog can show; Oops is the only one.
 */
namespace ObleBex.Models
{
    public enum EmojiType
    {
        Oops
    }
}
