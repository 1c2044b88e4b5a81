/*
 * Sets up a popup with Closable off, whose exit button quits the application and whose update
 * button calls Utils.OpenAppPage.
 */
using TaldaRio;
using UnityEngine;

public class PopupUpdateVersion : TaldaRio.Popup
{
    public void Init()
    {
        Closable = false;

        GetChildButton("ButtonExit").OnTouched = x =>
        {
            Application.Quit();
        };

        GetChildButton("ButtonUpdate").OnTouched = x =>
        {
            Utils.OpenAppPage();
        };
    }
}
