/// <summary>
/// Exposes a build label and two numeric build identifiers as mutable static fields.
/// </summary>
public class BuildInfo
{
	public static string Info = "local";
	public static int Number = 33993;
	public static int CL = 33993;
}
