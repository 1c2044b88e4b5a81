namespace TaldaRio
{
	using UnityEngine;

	/// <summary>
	/// An indicator for a currency (coins or points).
	/// </summary>
	public class CurrencyIndicator : GridLayout
	{
		/// <summary>
		/// A label used to display <see cref="Value"/>.
		/// <example>Example label text = "x500"</example>
		/// </summary>
		public tk2dTextMesh LabelValue;
		/// <summary>
		/// Sprite used to represent coins currency.
		/// </summary>
		public tk2dSprite SpriteCoins;
		/// <summary>
		/// Spirte used to represent credits (a.k.a. points).
		/// </summary>
		public tk2dSprite SpriteCredits;

		/// <summary>
		/// Gets the amount displayed by this currency indicator.
		/// </summary>
		/// <value>The amount of the currency to display.</value>
		public long Value { get { return long.Parse(this.LabelValue.text); } private set { this.LabelValue.text = value.ToString(); } }

		public CurrencyType Currency
		{
			get
			{
				// Inferred from which sprite is active; anything but coins reads as Credits.
				return this.SpriteCoins.gameObject.activeSelf
					? CurrencyType.Coins
					: CurrencyType.Credits;
			}
			private set
			{
				if (value != CurrencyType.Coins && value != CurrencyType.Credits)
				{
					// Unsupported types only log; both sprites are then hidden and the getter
					// reports Credits.
					Debug.LogWarning("Unsupported CurrencyType: " + value);
				}

				this.SpriteCoins.gameObject.SetActive(value == CurrencyType.Coins);
				this.SpriteCredits.gameObject.SetActive(value == CurrencyType.Credits);
			}
		}

		/// <summary>
		/// Assign the specified value and currency type to this currency indicator and reposition components accordingly.
		/// </summary>
		/// <param name="value">Value of the currency.</param>
		/// <param name="currency">Currency type.</param>
		public void Assign(long value, CurrencyType currency)
		{
			this.Value = value;
			this.Currency = currency;
			// Layout runs later so the grid reflows after the label width and visible sprite
			// change.
			this.LayoutLater();
		}
	}
}
