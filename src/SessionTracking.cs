using MelriLor.Core;
using MelriLor.Core.Storage;
using System;

/// <summary>
/// Responsible for keeping track of client sessions during an app's lifetime.
/// </summary>
public class SessionTracking : Singleton<SessionTracking> {
    #region Event Handlers

    public event Action OnSessionStart;
    public event Action OnSessionEnd;

    #endregion

    #region Properties

    /// <summary>
    /// True if current session was launched by a cold start (i.e. the client has just been launched).
    /// </summary>
    public bool IsColdBoot {
        get {
            return m_isColdBoot;
        }
    }

    /// <summary>
    /// The number of seconds elapsed in the current active session (not sleeping).
    /// </summary>
    public double SecondsSinceSessionStart {
        get {
            return (DateTime.UtcNow - m_sessionStartTime).TotalSeconds;
        }
    }

    /// <summary>
    /// The number of seconds between the end of the last session and the start of the current session.
    /// </summary>
    public double SecondsBetweenSessions {
        get {
            return (m_sessionStartTime - m_lastSessionEndTime).TotalSeconds;
        }
    }

    /// <summary>
    /// The number of seconds elapsed since this boot start.
    /// </summary>
    public double SecondsSinceBootStart {
        get {
            return (DateTime.UtcNow - m_bootStartTime).TotalSeconds;
        }
    }

    /// <summary>
    /// The number of seconds it took to complete this entire boot from the beginning.
    /// </summary>
    public double SecondsToCompleteBoot {
        get {
            return (m_bootFinishTime - m_bootStartTime).TotalSeconds;
        }
    }

    /// <summary>
    /// The accumulated total of all sessions in seconds since the very first boot.
    /// </summary>
    public double SecondsPlayedSinceFirstBoot {
        get {
            return m_lifetimeSessionTimeAtSessionStart + SecondsSinceSessionStart;
        }
    }

    /// <summary>
    /// The first ever session a game client was started.
    /// </summary>
    public DateTime Cohort {
        get {
            return m_firsteverSessionTime;
        }
    }


    /// <summary>
    /// The current count of all the times the app has been booted.
    /// </summary>
    public int SessionCount {
        get {
            return m_lifetimeSessionCount;
        }
    }

    /// <summary>
    /// The number of separate days the app has been active.
    /// </summary>
    public int DaysActive {
        get {
            int days = m_lifetimeActiveDaysAtSessionStart;
            // The stored day count only covers the day of session start; a session running past
            // local midnight adds one more day here.
            if (OnDifferentDays(m_sessionStartTime, DateTime.UtcNow)) {
                days++;
            }
            return days;
        }
    }

    /// <summary>
    /// The current session count since the first time the app was booted.
    /// </summary>
    public int SessionsSinceFirstBoot {
        get {
            return m_lifetimeSessionCount;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Invoked as soon as the first ever opportunity to run some startup code.
    /// </summary>
    public void Boot() {
        m_bootStartTime = DateTime.UtcNow;
        m_isColdBoot    = true;
        ActivateSession( true );
    }

    /// <summary>
    /// Invoked when the app has finished the first ever boot process.
    /// </summary>
    public void BootFinished() {
        m_bootFinishTime = DateTime.UtcNow;
        m_isBootFinished = true;
    }

    /// <summary>
    /// Invoked by Unity whhen app is paused/unpaused. Depending on 
    /// the platform, this may occur beyond the scope of application
    /// sessions (such as Android devices for example).
    /// </summary>
    /// <param name="paused"></param>
    void OnApplicationPause( bool paused ) {

        //Unless boot has reached a 'finished' state, we don't want to actually
        //do anything in here yet.

        if ( !m_isBootFinished ) {
            return;
        }

        if ( paused == false ) {
            ActivateSession( true );
        } else {
            ActivateSession( false );
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Both times are converted to local time first; a different year with the same day of year
    /// still counts as different.
    /// </summary>
    private bool OnDifferentDays(DateTime a,DateTime b)
    {
        DateTime aLocal = a.ToLocalTime();
        DateTime bLocal = b.ToLocalTime();

        return !( aLocal.Year == bLocal.Year && aLocal.DayOfYear == bLocal.DayOfYear );
    }

    /// <summary>
    /// An alternative flow to OnApplicationPause - allows us to mimic session 
    /// start/end in the editor and on platforms not supported.
    /// </summary>
    /// <param name="activate"></param>
    public void ActivateSession( bool activate ) {

		//Session Start

        if ( activate ) {

            // Listeners run before the start time and counters are refreshed, so during this event
            // they still see the previous session's values.
            if ( OnSessionStart != null ) {
                OnSessionStart();
            }

            m_sessionStartTime = DateTime.UtcNow;

            // A missing start time is taken as this session's start, so a first-ever launch
            // neither adds to the session count nor to the active days.
            if ( KeyValueStorage.TryGetValue( LAST_SESSION_START_TIME, out m_lastSessionStartTime ) == false ) {
                m_lastSessionStartTime = m_sessionStartTime;
            }

            // The new start time is written before the count below, so the next activation
            // compares against this session.
            KeyValueStorage.SetValue( LAST_SESSION_START_TIME, (Value)m_sessionStartTime );

            if ( KeyValueStorage.TryGetValue( SESSION_COUNT, out m_lifetimeSessionCount ) == false ) {
                m_lifetimeSessionCount = 1;
            }

            // Only a first-ever launch leaves the two times equal, so every later activation,
            // including a resume from pause, adds one to the count.
            if (m_lastSessionStartTime != m_sessionStartTime) //Only Increment if we are on a new session
            {
                m_lifetimeSessionCount++;
            }

            KeyValueStorage.SetValue( SESSION_COUNT, (Value)m_lifetimeSessionCount );

            if ( KeyValueStorage.TryGetValue( ACTIVE_DAYS, out m_lifetimeActiveDaysAtSessionStart ) == false ) {
                m_lifetimeActiveDaysAtSessionStart = 1;
            }

            // Days are compared in local time, so sessions at 23:50 and 00:10 count as two active
            // days even though they are minutes apart.
            if ( OnDifferentDays( m_sessionStartTime, m_lastSessionStartTime )) {
                m_lifetimeActiveDaysAtSessionStart++;
            }

            KeyValueStorage.SetValue( ACTIVE_DAYS, (Value)m_lifetimeActiveDaysAtSessionStart );
            
            bool foundEndTime = true;

            // Only a cold boot reads the stored end time; a resume keeps the end time set in
            // memory by the previous session end.
            if ( m_isColdBoot ) {
                //m_lastSessionEndTime is used by the Session Start tracking, so only lookup if this is the first time the app has
                //ever been activated.
                foundEndTime = KeyValueStorage.TryGetValue( LAST_SESSION_END_TIME, out m_lastSessionEndTime );
            }

            // With no stored end time, the gap is taken as zero, so SecondsBetweenSessions reads 0
            // on a first launch.
            if ( foundEndTime == false ) {
                //No end time set - probably because this is the first boot. Just set the start and end to the 
                //same time (assuming a duration of 0)
                m_lastSessionEndTime = m_sessionStartTime;
            }

            if ( KeyValueStorage.TryGetValue( TOTAL_SESSION_TIME, out m_lifetimeSessionTimeAtSessionStart ) == false ) {
				//Total Session time not recorded - this may be the first boot, so set it to 0.
                m_lifetimeSessionTimeAtSessionStart = 0.0f;
            }

            // The running total is written back unchanged so the key exists from the first session
            // on.
            KeyValueStorage.SetValue( TOTAL_SESSION_TIME, (Value)m_lifetimeSessionTimeAtSessionStart );

            // The first session time is written once and never overwritten afterwards, so Cohort
            // stays fixed.
            if ( KeyValueStorage.TryGetValue( FIRST_SESSION_TIME, out m_firsteverSessionTime ) == false ) {
                m_firsteverSessionTime = m_sessionStartTime;

                KeyValueStorage.SetValue( FIRST_SESSION_TIME, (Value)m_firsteverSessionTime );
            }


            LogState( "******************** Session Start ********************" );

            KeyValueStorage.Flush();
            Tracking.SessionStart();

        } else {

			//Session End

            if ( OnSessionEnd != null ) {
                OnSessionEnd();
            }

            // A session end is only seen through a pause, so an app killed without pausing leaves
            // the next launch cold.
            m_isColdBoot = false; //App is going to sleep, so mark next boot as not cold (although it is possible to kill the app
            //without going through the OnApplicationPause() process, but we can't track this propely yet).

            Tracking.SessionEnd();
            LogState( "******************** Session End ********************" );

            m_lastSessionEndTime = DateTime.UtcNow;
			KeyValueStorage.SetValue( LAST_SESSION_END_TIME, (Value)m_lastSessionEndTime );
			// SecondsPlayedSinceFirstBoot adds this session's length to the total read at session
			// start, e.g. 3600 stored plus 120 now gives 3720.
			KeyValueStorage.SetValue( TOTAL_SESSION_TIME, (Value)SecondsPlayedSinceFirstBoot);

            KeyValueStorage.Flush();
        }
    }

    /// <summary>
    /// Called at session start and end for logging; the body is empty, so it has no effect.
    /// </summary>
    private void LogState( string msg ) {
    }

    #endregion

    #region Private Member Properties

    private DateTime m_firsteverSessionTime;
    private DateTime m_bootStartTime;
    private DateTime m_sessionStartTime;
    private DateTime m_lastSessionStartTime;
    private DateTime m_lastSessionEndTime;
    private DateTime m_bootFinishTime;
    private bool     m_isBootFinished;
    /// <summary>
    /// Boot sets this again; only a session end clears it.
    /// </summary>
    private bool     m_isColdBoot = true; //Always true at app start (i.e. OnApplicationPause with 'false' for pause will only happen when app returns from sleep).
    private double   m_lifetimeSessionTimeAtSessionStart;
    private int      m_lifetimeActiveDaysAtSessionStart;
    private int      m_lifetimeSessionCount;

    #endregion

    #region Private Member Constants 

    private const string LAST_SESSION_END_TIME    = "str:lse";
    private const string LAST_SESSION_START_TIME  = "str:lss";
    private const string TOTAL_SESSION_TIME       = "str:ov";
    private const string FIRST_SESSION_TIME       = "str:fs";
    private const string ACTIVE_DAYS              = "str:ad";
    private const string SESSION_COUNT            = "str:sc";
    #endregion
}
