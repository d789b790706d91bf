/// <summary>
/// Receives the events a property posts when it is activated on, or removed from, a target.
/// Registered through PropertyController.RegisterForEvents.
/// </summary>
public interface IPropertyListener
{
	void OnPropertyEvent( PropertyController.PropertyEventArgs args );
}
