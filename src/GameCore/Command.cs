/*
 * Binds the generic command base to itself, so parsed nodes are Command.
 */
namespace GameCore
{
    public class Command : Command<Command>
    {
    }
}
