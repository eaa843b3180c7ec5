using MelvoNia;

/// <summary>
/// Has no members, so all behaviour comes from MelvoNia.Main.
/// </summary>
public class Main : MelvoNia.Main
{
}
