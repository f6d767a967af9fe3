using System;

/// <summary>
/// Defines the result of a local players defense against opponent PvP and
/// stores additional information about the opponent.
/// </summary>
public sealed class PvPDefenseResult
{
    public IInboxMessage Message;
    public string AttackerAlias; //Straming the Alias as it's easier not to worry about the above Message an the associated data not being available in all cases
    public string AttackerMonsterId;//as above

    public PvPDefenseResult( IInboxMessage message, LeaderboardEntry opponentLB )
    {
        Message = message;
        // With no leaderboard entry, the alias and monster are filled in later from the message
        // data.
        if ( opponentLB != null )
        {
            AttackerAlias = opponentLB.alias;
            AttackerMonsterId = opponentLB.monster_id;
        }
    }

    public int GetScore()
    {
        return Message.Get<int>( InboxManager.Fields.RaidedScore, 0 );
    }

    /// <summary>
    /// Fills out two player result structs specific for the results UI.
    /// The directions are split up to make the default values clear.
    /// </summary>
    public void GetPlayerResults( out PVPResultPlayerPopulator.Result local, out PVPResultPlayerPopulator.Result remote )
    {
        local = new PVPResultPlayerPopulator.Result();
        remote = new PVPResultPlayerPopulator.Result();

        local.IsLocal = true;
        remote.IsLocal = false;

        local.IsAttacker = false;
        remote.IsAttacker = true;

        local.Name = string.Empty;
        remote.Name = AttackerAlias ?? string.Empty;

        object obj;
        // The alias from the message is only a fallback for when the leaderboard gave none.
        if ( string.IsNullOrEmpty( remote.Name ) && Message.Data.TryGetValue( "alias", out obj ) )
        {
            remote.Name = Convert.ToString( obj );
        }

        if ( Message.Data.TryGetValue( "attacker_level", out obj ) )
        {
            remote.PlayerLevel = Convert.ToInt32( obj );
        }

        local.PlayerLevel = ManagerCollection.Get<PlayerLevel>().DetermineLevel(); // Always level of local player

        if ( Message.Data.TryGetValue( "attacker_power", out obj ) )
        {
            remote.PowerLevel = Convert.ToInt32( obj );
        }

        if ( Message.Data.TryGetValue( "defender_power", out obj ) )
        {
            local.PowerLevel = Convert.ToInt32( obj );
        }

        if ( Message.Data.TryGetValue( "score", out obj ) )
        {
            local.Score = Convert.ToInt32( obj );
        }

        int cap = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().MaxGeneratorsPerGroup;
        // The attacker's score is the remainder of the cap, for example a cap of 10 and a local
        // score of 7 gives 3.
        remote.Score = cap - local.Score;

        if ( Message.Data.TryGetValue( "attackers_killed", out obj ) )
        {
            remote.Casualties = Convert.ToInt32( obj );
        }

        if ( Message.Data.TryGetValue( "defenders_killed", out obj ) )
        {
            local.Casualties = Convert.ToInt32( obj );
        }

        if ( Message.Data.TryGetValue( "attackers_total", out obj ) )
        {
            remote.TotalSent = Convert.ToInt32( obj );
        }

        if ( Message.Data.TryGetValue( "defenders_total", out obj ) )
        {
            local.TotalSent = Convert.ToInt32( obj );
        }

        // A missing raid location falls back to location 0 for both the name and the avatar.
        int raidLocation = 0;
        if ( Message.Data.TryGetValue( "raid_location", out obj ) )
        {
            raidLocation = Convert.ToInt32( obj );
        }

        // The local player's displayed name is the raided location's name, not an alias.
        local.Name = LocalisationStrings.GetLocationName( raidLocation );
        local.MonsterID = ManagerCollection.Get<CharacterManager>().GetAvatarMonsterID( raidLocation );
        remote.MonsterID = AttackerMonsterId;//used to derive from the location monster.  Now we read from the server response
        // The monster id in the message overrides the leaderboard's one.
        if ( Message.Data.TryGetValue( "monster_id", out obj ) ) // just in case it's ever included in the server response
        {
            remote.MonsterID = Convert.ToString( obj );
        }

        if ( string.IsNullOrEmpty( remote.MonsterID ) )//it'll be empty for oponents that lost PvP bc they haven't had a chance to send a server update
        {
            remote.MonsterID = local.MonsterID;//because our message is now taking care of it.  Although it may be different as setups can change after the battle
        }
    }
}
