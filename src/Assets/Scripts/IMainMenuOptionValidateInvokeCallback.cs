/// <summary>
/// Asked by MainMenuOptionsHandler before it opens the options on Escape.
/// </summary>
public interface IMainMenuOptionValidateInvokeCallback {
	bool RequestStartOptions();
}
