/// <summary>
/// An item that draws itself in an editor foldout. At run time Render draws nothing and returns
/// whether anything was changed.
/// </summary>
public interface IRenderable
{
	bool Collapsed { get; set; }
	string DisplayName { get; }
	bool Render();
}
