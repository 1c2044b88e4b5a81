/// <summary>
/// Startup entry scene that keeps the screen on, loads "LoginScene" and adds one to the stored
/// "num_sessions" counter, which starts from 0.
/// </summary>
public class LoginSceneLoader : TaldaRio.EntryScene
{
    public override void Awake()
    {
        base.Awake();
        PriroVio.PSPluginController.KeepScreenAlwaysOn();
        UnityEngine.Application.LoadLevel("LoginScene");
        UnityEngine.PlayerPrefs.SetInt("num_sessions", UnityEngine.PlayerPrefs.GetInt("num_sessions", 0) + 1);
    }
}
