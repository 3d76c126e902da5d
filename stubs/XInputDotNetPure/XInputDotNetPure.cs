// Stand-in for the XInputDotNetPure gamepad library: src only imports the namespace (GameRuleBase, GameRuleManager) and calls none of its members, so the GamePad entry class is declared empty to give the namespace a type.
namespace XInputDotNetPure
{
    public static class GamePad
    {
    }
}
