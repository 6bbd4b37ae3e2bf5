/*
 * Empty class with only a parameterless constructor and no members.
 */
using TalneVel.Http.Common;
using TalneVel.Http;

internal sealed class EmptyHelper
{
   public EmptyHelper()
   {
   }
}
