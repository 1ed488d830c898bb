/*
 * Gives a list of Action values its own type name, adding no members.
 */
namespace LenelCommunication.Common.Models
{
    public class Actions : List<Action>
    {
    }
}
