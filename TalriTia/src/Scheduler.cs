/*
 * Empty common base for schedulers, deriving from ObjectType.
 */
namespace TalriTia
{
    public class Scheduler : ObjectType
    {
    }
}
