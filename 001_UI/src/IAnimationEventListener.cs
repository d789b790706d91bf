/// <summary>
/// Receives the animator state enter and exit notifications raised by AnimationEventReceiver.
/// </summary>
public interface IAnimationEventListener
{
	void OnStateStarted( AnimationEventReceiver.AnimationEventArgs args );
	void OnStateFinished( AnimationEventReceiver.AnimationEventArgs args );
}
