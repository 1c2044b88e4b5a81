/*
 * Collects email, name, password and gender for a new account and registers it. OnStart wires the
 * buttons, fills the name field from the email when mail editing ends, and keeps the two gender
 * boxes exclusive. Pressing create reads the fields into members and validates them in a fixed
 * order. Only then does it show a named loading popup and call TalsavikAuthentication.Register,
 * whose error callback closes that popup and shows a localized error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using UnityEngine;
using TaldaRio;
using TaldaRio.Extensions;


public class PopupSignUp : Popup {
	
	#region Private members

	private string email = String.Empty;
	private string username = String.Empty;
	private string password = String.Empty;
	private bool male       = false;
	
	#endregion
	
	#region Popup
	
	protected override void OnStart()
	{
		base.OnStart();
		
		// Button actions
		//
		GetChildButton("ButtonClose").OnTouched = delegate(Button x) {
			Close();
		};
		GetChildButton("ButtonCreate").OnTouched = delegate(Button x) {
			SignUp();
		};
		GetChildButton("ButtonEula").OnTouched = delegate(Button x) {
			Application.OpenURL(Locales.GetInstance().Get("PopupSignUp.legalUrl"));
		};
        Debug.Log(Locales.GetInstance().Get("PopupSignUp.legalUrl"));
		GetChildWidget<TextField>("TextFieldMail").OnDoneDelegate = delegate(TextField x) {
            var buffer = GetChildWidget<TextField>("TextFieldMail").GetText();
            GetChildWidget<TextField>("TextFieldName").SetText(ParseNameFromMail(buffer));
					};
		
		// Gender CheckBoxes: only one of them can be checked at once
		//
		var cBoxFemale = GetChildWidget<CheckBox>("CheckBoxFemale");
		// Female is the default. Each touch handler unchecks the other box and checks its own, so
		// both never end up checked.
		cBoxFemale.SetChecked(true);
		
		var cBoxMale = GetChildWidget<CheckBox>("CheckBoxMale");
		cBoxFemale.OnTouched = delegate(Button x) {
			cBoxMale.SetChecked(false);
			cBoxFemale.SetChecked(true);
		};
		cBoxMale.OnTouched = delegate(Button x) {
			cBoxFemale.SetChecked(false);
			cBoxMale.SetChecked(true);
		};
		
		if (!ShouldShowGender()) {
			// Hide these check boxes
			cBoxFemale.SetActive(false);
			cBoxMale.SetActive(false);
		}
	}

	bool ShouldShowGender()
	{
		return !GameController.ExludeFromReview();
	}
	
	#endregion
	#region Private methods

	private void SignUp()
	{	
		email    = GetChildWidget<TextField>("TextFieldMail").GetText();
		username = GetChildWidget<TextField>("TextFieldName").GetText();
		password = GetChildWidget<TextField>("TextFieldPassword").GetText();
		// This is read even when the boxes are hidden, in which case RegisterPlayer sends
		// "UNDEFINED" instead.
		male     = GetChildWidget<CheckBox>("CheckBoxMale").IsChecked();
		
		// Validate data
		if (Validate()) {
			RegisterPlayer();
		}
	}
	
	private bool Validate()
	{
		// Checks stop at the first failure, so one error opens per attempt. The password check
		// opens its own popup, and this method only empties the password field.
		if (!ValidateMail()) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.mail"));
			return false;
		}
		
		if (!ValidateUsername()) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.name"));
			return false;
		}
		
		if (!ValidatePassword()) {
			ClearFields(GetChildWidget<TextField>("TextFieldPassword"));
			return false;
		}
		
		return true;
	}
	
	private void RegisterPlayer()
	{
        // The popup is opened under the name "PopupSignupLoading" so CloseLoadingPopup closes this
        // same instance.
        OpenPopup<PopupLoading>(delegate(PopupLoading popup) {
            popup.SetText(Locales.GetInstance().Get("PopupSignUp.feedback"));
            }, null, "PopupSignupLoading");
		
		TalsavikAuthentication.Register(email, username, password, ShouldShowGender() ? (male ? "MALE" : "FEMALE") : "UNDEFINED", (stats) => {
			Debug.Log("Registration OK");
			PlayerPrefs.SetString("savedEmail", email);
			GameController.Instance.Connection.Retry(TalsavikConnection.LoginType.TalsaVik);
		}, error => {
			Debug.Log("Registration ERROR: " + error.DebugText());
			CloseLoadingPopup();
			OpenErrorPopup(Locales.Instance.Get(error.GetLocaleKey()));
		});
	}

	private void CloseLoadingPopup()
	{
		ClosePopup<PopupLoading>("PopupSignupLoading");
	}

	#region Validation
	
	private bool ValidateMail()
	{
		return new Regex(@"[A-Z0-9a-z._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,4}").IsMatch(email);
	}
	
	private bool ValidatePassword()
	{
		var weakPasswords = new List<string>{ "1qaz2wsx", "123qwe", "abcd1234", "trustno1", "1q2w3e", "snoopy1", "adobe123", "abc123", "adobe1", "password1", "1q2w3e4r" };
		
		// Checks run in order: length, then letter, then digit, then the list. "abc12" passes all
		// of them, while "12345" fails the letter check.
		if (password.Length < 5) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.pass1"));
			return false;
		}
		
		if (!password.Any(Char.IsLetter)) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.pass2"));
			return false;
		}
		
		if (!password.Any(Char.IsDigit)) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.pass3"));
			return false;
		}
		
		// List.Contains compares exactly, so only an identical, same-case string is rejected.
		if (weakPasswords.Contains(password)) {
			OpenErrorPopup(Locales.GetInstance().Get("SignUpErrors.pass4"));
			return false;
		}
		
		return true;
	}
	
	private bool ValidateUsername()
	{
		// One character fails; two pass.
		return username.Length > 1;
	}
	
	private static string ParseNameFromMail(string email)
	{
		// The name is everything before the first '@', so "abc@def" gives "abc", and text with no
		// '@' gives an empty string.
		if (email.Contains('@')) {
			return email.Substring(0, email.IndexOf('@'));
		}
		
		return String.Empty;
	}
	
	private static void ClearFields(params TextField[] fields)
	{
		foreach (TextField txtField in fields) {
			txtField.Clear();
		}
	}
	
	private void OpenErrorPopup(string errMsg)
	{
		OpenPopup<PopupError>(delegate(PopupError p) {
			p.SetText(errMsg);
		});
	}
	
	#endregion
	#endregion
}
