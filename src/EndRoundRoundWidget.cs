/*
 * Styles one round column by its offset from the current round: negative is past, zero is current,
 * positive is upcoming. Past and current rounds show the check mark; upcoming rounds show the
 * clock.
 */
using TaldaRio;

public class EndRoundRoundWidget : Node
{
	public void Init(int diffRound, int numPlayers, bool pairs)
	{
		base.GetComponent<tk2dSprite>().SetSprite((diffRound < 0) ? "Caja_ronda_anterior" : ((diffRound != 0) ? "Caja_ronda_pro\u0081xima" : "Caja_ronda_actual"));
		base.GetChildSprite("SpriteCheck").gameObject.SetActive(diffRound <= 0);
		base.GetChildSprite("SpriteClock").gameObject.SetActive(diffRound > 0);
		for (int i = 1; i <= 3; i++)
		{
			tk2dSprite childSprite = base.GetChildSprite("SpriteSeparation" + i);
			// Separator i shows only when i is below numPlayers, so 3 players show separators 1
			// and 2. Pairs mode hides all of them.
			childSprite.gameObject.SetActive(i < numPlayers && !pairs);
			childSprite.SetSprite((diffRound == 0) ? "puntos_fondo-blanco" : "puntos_fondo-azul");
		}
	}
}
