/*
 * Forwards two kinds of analytics events to Facebook app events and ignores every other event,
 * session call and monetisation call. Environment progress events become a one-time unlock event
 * per environment number, and the new-user funnel's final step becomes a tutorial completion
 * event.
 */
using Facebook.Unity;
using MelriLor.Core.Storage;
using MelriLor.Analytics;
using System.Collections.Generic;

public class DKCFBAnalyticsProvider : AnalyticsProvider
{
	private static readonly string c_finalNUFStep = "BOSSROOM_MADETECH";

	public DKCFBAnalyticsProvider ()
	{
	}

	public override void ResumeSession ()
	{
	}

	public override void PauseSession ()
	{
	}

	public override void Send ( AnalyticEvent appEvent )
	{
		if ( "Progress" == appEvent.Name )
		{
			System.IConvertible progressionTypeValue;
			System.IConvertible progressAchievedValue;
			int progressNumber;
			if ( appEvent.Attributes.TryGetValue( "ProgressionType", out progressionTypeValue ) && progressionTypeValue.ToString() == "Environments")
			{
				if ( appEvent.Attributes.TryGetValue( "ProgressAchieved", out progressAchievedValue ) && int.TryParse( progressAchievedValue.ToString(), out progressNumber ) )
				{
					string fbKey = string.Format( "dojo:fb:ev:pr:{0}", progressNumber );
					// The flag is set and flushed before logging, so each environment number is
					// logged at most once across sessions; for example ProgressAchieved 3 checks
					// and then sets key dojo:fb:ev:pr:3 and logs environment_unlock_3.
					if ( !KeyValueStorage.GetValue( fbKey, false ).ToBoolean( null ) )
					{
						KeyValueStorage.SetValue( fbKey, true );
						KeyValueStorage.Flush();
						FB.LogAppEvent( string.Format( "environment_unlock_{0}", progressNumber ) );
					}
				}
			}
		}
		else if ( "funnel.nuf" == appEvent.Name )
		{
			System.IConvertible stepValue;
			if ( appEvent.Attributes.TryGetValue( "AdditionalInformation", out stepValue ) && stepValue.ToString() == c_finalNUFStep )
			{
	            FB.LogAppEvent("fb_mobile_tutorial_completion");
			}
		}
	}

	public override void MonetisationEvent ( string type, float price, string currency_code, string formatted_price, int quantity, System.Collections.Generic.Dictionary<string, object> transactionData )
	{
	}
}
