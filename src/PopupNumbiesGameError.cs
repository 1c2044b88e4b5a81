/*
 * Fills the game error popup with localised text keyed by an error number and shows either a Zs
 * balloon or a text balloon. InitLabels caches the children, Init builds the four keys and picks
 * the icon, and SetText applies the text.
 */
using TaldaRio;

public class PopupNumbiesGameError : PopupError
{
	private tk2dSprite spriteBalloonZs;
	private tk2dSprite spriteIcon;
	private tk2dTextMesh labelBalloonText1;
	private tk2dTextMesh labelBalloonText2;
	
	private tk2dTextMesh labelText1;
	private tk2dTextMesh labelText2;

	private tk2dSprite iconError;
	
	#region Init
	protected override void InitLabels()
	{
		spriteBalloonZs = GetChildSprite("SpriteBalloonZs");
		spriteIcon = GetChildSprite("SpriteIcon");
		labelBalloonText1 = GetChildLabel("LabelBalloonText1");
		labelBalloonText2 = GetChildLabel("LabelBalloonText2");
		
		labelText1 = GetChildLabel("LabelText1");
		labelText2 = GetChildLabel("LabelText2");
		iconError = GetChildSprite("IconError");
	}

	// 'showZs' indica qual desenho será exibido, se é um bolão com ZZZ ou com texto
	public void Init(int idError)
	{
		// Keys run from Numbies.Error{id}.1 to .4, for example Numbies.Error10.1; only error 20
		// shows the Zs balloon.
		SetText(Locales.GetInstance().Get("Numbies.Error" + idError + ".1"),
		        Locales.GetInstance().Get("Numbies.Error" + idError + ".2"),
		        Locales.GetInstance().Get("Numbies.Error" + idError + ".3"),
		        Locales.GetInstance().Get("Numbies.Error" + idError + ".4"),
		        (idError == 20)

		        );
		
		// Error 10 gets the scared icon, and every other code gets the sleeping one.
		if(idError == 10)
		{
			spriteIcon.SetSprite("ico-scarenumbie-water");
		}
		else
		{
			spriteIcon.SetSprite("ico-sleepnumbie-water");
		}
	}
	
	public void SetText(string text1, string text2, string balloonText1, string balloonText2, bool showZs)
	{
		labelText1.text = text1;
		labelText2.text = text2;
		
		// Exactly one of the Zs sprite and the first balloon line stays active, and the second
		// balloon line is set in both cases.
		if(showZs)
		{
			labelBalloonText1.gameObject.SetActive(false);
		}
		else
		{
			spriteBalloonZs.gameObject.SetActive(false);
			labelBalloonText1.text = balloonText1;
		}
		
		labelBalloonText2.text = balloonText2;
	}
	#endregion

	/// <summary>
	/// Empty override: this popup shows no feedback for any type.
	/// </summary>
	public override void SetFeedback(FeedbackType type)
	{
	}
}
