/*
 * Fills the inherited platform parameters on Android by calling into Java through Unity's JNI
 * bridge when the object is constructed. Two independent try blocks run in order: the first reads
 * the package name and advertising identifier through the current activity, and the second reads
 * app, device and locale values from static methods of a Java helper class. A failure in either
 * block is logged without stopping the other.
 */
using UnityEngine;

namespace MelriLor.Core.Platform
{
  public class ParametersPlaform_Android : ParametersPlatform
  {
    public ParametersPlaform_Android()
    {
      try
      {
        // Set before any Java call, so this value stays even if the lookup below throws.
        this.AdvertisingIDType = "AAID";
        using (AndroidJavaClass androidJavaClass1 = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
          using (AndroidJavaObject androidJavaObject1 = androidJavaClass1.GetStatic<AndroidJavaObject>("currentActivity"))
          {
            using (AndroidJavaObject androidJavaObject2 = androidJavaObject1.Call<AndroidJavaObject>("getApplicationContext"))
              this.BundleIdentifier = androidJavaObject2.Call<string>("getPackageName");
            using (AndroidJavaClass androidJavaClass2 = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient"))
            {
              // The activity is passed as the Context argument, and the returned info object
              // supplies both the identifier and the limit-tracking flag.
              using (AndroidJavaObject androidJavaObject3 = androidJavaClass2.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", (object) androidJavaObject1))
              {
                this.AdvertisingID = androidJavaObject3.Call<string>("getId").ToString();
                // Negated because tracking counts as enabled only when the user has not limited ad
                // tracking.
                this.IsAdvertisingTrackingEnabled = !androidJavaObject3.Call<bool>("isLimitAdTrackingEnabled");
              }
            }
          }
        }
      }
      catch
      {
        Log.Error("ParametersPlaform_Android::ParametersPlaform_Android Can't get AdvertisingId");
      }
      // Runs even if the advertising lookup failed; an exception here stops at the failing call,
      // keeping the fields assigned before it.
      try
      {
        using (AndroidJavaClass androidJavaClass = new AndroidJavaClass("com.melrilor.Parameters"))
        {
          this.AppVersion = androidJavaClass.CallStatic<string>("getBundleVersion");
          this.AppVersionCode = androidJavaClass.CallStatic<string>("getBundleVersionInternal");
          this.Carrier = androidJavaClass.CallStatic<string>("getCarrier");
          // A null or empty carrier is replaced by the shared unknown marker, so it is not
          // reported as empty.
          if (string.IsNullOrEmpty(this.Carrier))
            this.Carrier = Parameters.UnknownParamString;
          this.DeviceName = androidJavaClass.CallStatic<string>("getDevice");
          this.DeviceShortName = androidJavaClass.CallStatic<string>("getDeviceShort");
          // A true result gives "tablet" and false gives "phone"; the same Java call is made again
          // below for IsTablet.
          this.DeviceType = !androidJavaClass.CallStatic<bool>("IsTablet") ? "phone" : "tablet";
          this.DeviceManufacturer = androidJavaClass.CallStatic<string>("getManufacturer");
          this.IsTablet = androidJavaClass.CallStatic<bool>("IsTablet");
          this.Language = androidJavaClass.CallStatic<string>("getDefaultLanguage");
          this.Locale = androidJavaClass.CallStatic<string>("getLocale");
          this.OS = "android";
          this.OsVersion = androidJavaClass.CallStatic<string>("getSdkVersion");
          this.UDID = androidJavaClass.CallStatic<string>("getAndroidId");
          this.SecurityScore |= Parameters.UnknownParamInt;
        }
      }
      catch
      {
        Log.Error("ParametersPlaform_Android::ParametersPlaform_Android Can't get device params");
      }
    }
  }
}
