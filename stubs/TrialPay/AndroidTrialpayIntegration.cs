// Stand-in for the TrialPay SDK's native side (ITrialpayIntegration, AndroidTrialpayIntegration), which the vendored
// src/TrialpayIntegration.cs uses: settings are kept; no offer wall is ever available, so open does nothing.
using System.Collections.Generic;

public interface ITrialpayIntegration
{
    string getSdkVersion();
    bool isAvailable(string touchpointName);
    void open(string touchpointName);
    void openOfferwall(string vic, string sid);
    void registerUnitySendMessage(string objectName, string methodName);
    void registerVic(string touchpointName, string vic);
    void setAge(int age);
    void setCustomParam(string paramName, string paramValue);
    void setGender(char gender);
    void setSid(string sid);
    void setVerbose(bool verbose);
    void startAvailabilityCheck(string touchpointName);
}

public class AndroidTrialpayIntegration : ITrialpayIntegration
{
    private readonly Dictionary<string, string> vicByTouchpoint = new Dictionary<string, string>();
    private readonly Dictionary<string, string> customParams = new Dictionary<string, string>();

    public string Sid { get; private set; }
    public int Age { get; private set; }
    public char Gender { get; private set; }
    public bool Verbose { get; private set; }

    public string getSdkVersion()
    {
        // A fixed string here, where the real getSdkVersion reports the version of the native
        // TrialPay SDK.
        return "standin";
    }

    public bool isAvailable(string touchpointName)
    {
        return false;
    }

    public void open(string touchpointName)
    {
    }

    public void openOfferwall(string vic, string sid)
    {
    }

    /// <summary>
    /// Ignored here, so no TrialPay callback ever reaches a Unity object through SendMessage.
    /// </summary>
    public void registerUnitySendMessage(string objectName, string methodName)
    {
    }

    public void registerVic(string touchpointName, string vic)
    {
        vicByTouchpoint[touchpointName] = vic;
    }

    public void setAge(int age)
    {
        Age = age;
    }

    public void setCustomParam(string paramName, string paramValue)
    {
        customParams[paramName] = paramValue;
    }

    public void setGender(char gender)
    {
        Gender = gender;
    }

    public void setSid(string sid)
    {
        Sid = sid;
    }

    public void setVerbose(bool verbose)
    {
        Verbose = verbose;
    }

    public void startAvailabilityCheck(string touchpointName)
    {
    }
}
