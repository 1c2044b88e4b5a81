/*
 * Shows up to four achievement icons with loading spinners and lock overlays. OnAwake finds the
 * holder, spinner and lock for each slot under VirtualPosition0 to VirtualPosition3 and hides the
 * spinners, locks and category label. SetAchievements fills the slots in order and hides the
 * holders of unused slots. InitAchievement shows a spinner while the image downloads. When the
 * download completes, it wires touch handlers, removes the spinner, shows the lock and dims
 * achievements not yet earned.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


internal class WidgetAchievementsBar : Node {

	/// <summary>
	/// Fixed at four slots, matching the loop count in OnAwake and the last-slot index 3 used in
	/// SetAchievements.
	/// </summary>
	private readonly AchievementElements[] achievementElements = new AchievementElements[4];

	private struct AchievementElements{
		public readonly GameObject SpriteHolder;
		public readonly Spinner Spinner;
		public readonly GameObject SpriteLock;

		public AchievementElements(GameObject spriteHolder, Spinner spinner, GameObject spriteLock){
			SpriteHolder = spriteHolder;
			Spinner = spinner;
			SpriteLock = spriteLock;
		}
	}

	/// <summary>
	/// Receives the touched button, its achievement and whether it sits in the fourth slot.
	/// </summary>
	public System.Action<Button, AchievementExt, bool> ButtonListener;
	private AchievementExt[] achievements;
	public TaldaRio.Label LabelCategory { get; private set; }

	protected override void OnAwake () {
		base.OnAwake();
		// Icon holders draw one sorting order above this widget, on the same layer.
		int sortingOrder = this.GetSortingOrder() + 1;
		string sortingOrderLayer = this.GetSortingLayer();
		for(int i = 0; i < 4; i++){
			GameObject spriteHolderGO = transform.FindChild("VirtualPosition" + i + "/SpriteHolder" + i).gameObject;
			spriteHolderGO.SetSortingOrder(sortingOrder);
			spriteHolderGO.SetSortingLayer(sortingOrderLayer);

			Spinner spriteSpinner = transform.FindChild("VirtualPosition" + i + "/SpriteSpinner" + i).GetComponent<Spinner>();
			spriteSpinner.Stop();
			spriteSpinner.SetActive(false);

			GameObject spriteLockGO = transform.FindChild("VirtualPosition" + i + "/SpriteLock" + i).gameObject;
			spriteLockGO.SetActive(false);
			achievementElements[i] = new AchievementElements(spriteHolderGO, spriteSpinner, spriteLockGO);

		}

		LabelCategory = this.GetChildPsLabel("LabelCategoryName");
		LabelCategory.SetActive(false);
	}

    public void SetLabelCategoryText(string text) {
		LabelCategory.SetActive(true);
		LabelCategory.text = text;
	}

	public void SetAchievements(AchievementExt[] achievs) {
        this.achievements = achievs;
		for (int i = 0; i < achievementElements.Length; i++) {
			// Same as i < achievements.Length. With two achievements, slots 0 and 1 are filled and
			// slots 2 and 3 hide their holders; entries past the fourth are ignored.
			if(i <= achievements.Length - 1){
				InitAchievement(achievements[i], achievementElements[i], i == 3);
			}else{
				achievementElements[i].SpriteHolder.SetActive(false);
			}
		}
	}

    private void InitAchievement(AchievementExt achievement, AchievementElements elements, bool last) {
        elements.Spinner.SetActive(true);
        elements.Spinner.Play();

        // Runs once the image download finishes, with the object holding the image.
        System.Action<bool, GameObject> loaded = (completedWithoutErrors, go) => {
            var button = go.GetOrAddComponent<Button>();
            var lockButton = elements.SpriteLock.GetOrAddComponent<Button>();
            var lockAnimation = lockButton.GetComponent<Animation>();
            // The image and the lock share one callback, so touching either reports to
            // ButtonListener and plays the lock animation.
            Button.OnTouchedDelegate lockCallback = delegate (Button b) {
				ButtonListener(b, achievement, last);
                lockAnimation.Play();
            };
            lockButton.OnTouched = lockCallback;
            button.OnTouched = lockCallback;

            elements.Spinner.Stop();
            elements.Spinner.SetActive(false);

            elements.SpriteLock.SetActive(!achievement.Achieved);

            // Unachieved icons have every mesh vertex color set to white at alpha 0.33, which dims
            // the image behind the visible lock.
            if (!achievement.Achieved) {
                var meshRenderer = elements.SpriteHolder.GetComponent<MeshFilter>().mesh;

                var newColor = new Color(1, 1, 1, 0.33f);
                var colours = meshRenderer.colors;
                for(var i = 0; i < colours.Length; i++) {
                    colours[i] = newColor;
                }

                meshRenderer.colors = colours;
            }
        };

        DownloadImage(achievement.ImageUrl, elements.SpriteHolder, DownloadController.CacheType.ExpireTime, null, default(Vector2), loaded);
    }

}
