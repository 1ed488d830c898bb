/*
 * Gives a list of Event models its own type name, adding no members.
 */
using DorveBex.Common.ACC.API.Models;

namespace LenelCommunication.Common.Models
{
    public class Events : List<Event>
    {
    }
}
