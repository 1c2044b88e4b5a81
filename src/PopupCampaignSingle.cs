/*
 * A campaign popup variant whose overrides only call PopupCampaign's implementations, keeping its
 * behaviour unchanged.
 */
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Util;
public class PopupCampaignSingle : PopupCampaign {

  protected override void OnAwake() {
    base.OnAwake();
  }

  protected override void ShowCampaign() {
    base.ShowCampaign();
  }
}
