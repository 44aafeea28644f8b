/*
 * Empty subclass that gives Command a concrete AsonNode type.
 */
namespace GameCore
{
    public class AsonNode : Command<AsonNode>
    {
    }
}
