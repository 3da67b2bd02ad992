/*
 * Turns gameplay events into Steam achievement unlocks. OnLoaded subscribes static handlers to
 * game events. Each handler checks its condition and calls a public method that passes an
 * AchievementName constant to GiveAchievement. OnQuit, hooked to Application.quitting, removes the
 * same subscriptions. The only shared state is mimicsFound, which counts mimics per map and is
 * reset whenever a map loads.
 */
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class SteamAchievementUtils{

	/// <summary>
	/// Mimics found since the last map load. OnMapChanged sets it back to zero, so the 10 and 20
	/// thresholds count per map.
	/// </summary>
	static int mimicsFound = 0;

	//Initalizing
	public static void OnLoaded(){
		// Every further call of OnLoaded adds another handler to each += event below, and that
		// award would then run once per handler.
		PlayerController.OnPlayerClientSet.SubscribeToEvent(OnClientSet);
		MultiplayerNetworkManager.OnMapLoaded.SubscribeToEvent(OnMapChanged);

		SpiderMimic.OnMimicFound_C += SpiderMimic_OnMimicFound_C;

		GameFinisher.OnMapComplete += GameFinisher_OnMapComplete;

		Bowling.OnBowlingReset += Bowling_OnBowlingReset;

		WorldServer.OnCollectiblesChanged.SubscribeToEvent(OnCollectiblesChanged);

		BasketballHoop.OnBallEneteredAnyHoop += BasketballHoop_OnBallEneteredAnyHoop;

		Application.quitting += OnQuit;
	}

	static void OnQuit(){

		// It unhooks itself first, then each subscription made in OnLoaded, so no handler runs
		// during shutdown.
		Application.quitting -= OnQuit;
		
		WorldServer.OnCollectiblesChanged.UnsubscribeToEvent(OnCollectiblesChanged);
		Bowling.OnBowlingReset -= Bowling_OnBowlingReset;
		GameFinisher.OnMapComplete -= GameFinisher_OnMapComplete; 
		SpiderMimic.OnMimicFound_C -= SpiderMimic_OnMimicFound_C; 
		BasketballHoop.OnBallEneteredAnyHoop -= BasketballHoop_OnBallEneteredAnyHoop; 
		MultiplayerNetworkManager.OnMapLoaded.UnsubscribeToEvent(OnMapChanged); 
		PlayerController.OnPlayerClientSet.UnsubscribeToEvent(OnClientSet);
	}

	static void OnClientSet(PlayerController a) { WelcomeToLonderverse();  }

    static void OnCollectiblesChanged((int currentlyCollected, int collectablesCount) a){
		// This only passes when the total is reached: (12, 12) goes on, while (11, 12) returns.
		// The active scene's name then picks the map.
		if(a.currentlyCollected != a.collectablesCount) return;
		Scene scene = SceneManager.GetActiveScene();
		// Scenes other than the two listed award nothing.
		switch(scene.name){
			case "ZortaganeMapOlan":
				AllCollectiblesFoundOnZortagene();
				break;
			case "YozgatMapOlan":
				AllCollectiblesFoundOnYozgat();
				break;
		}
	}

    static void Bowling_OnBowlingReset(Bowling a, int amountStriken, int ballsThrown, int skittlesCount)
    {
		// A strike needs every skittle down with one ball. Ten of ten after one throw qualifies,
		// but ten of ten after two throws does not.
		if(amountStriken == skittlesCount && ballsThrown == 1) {
			BowlingStrike();
		}
    }

    private static void BasketballHoop_OnBallEneteredAnyHoop(int hoopIndex)
    {
		// Only hoop index -1 awards this. Any other index is ignored.
		if(hoopIndex == -1){
			TheThirdHoop();
		}
    }

    static void GameFinisher_OnMapComplete(string activeSceneName)
    {
		// This check is separate from the switch, so finishing a listed map above 0.99 chaos
		// awards both achievements.
		if(WorldServer.ChaosValueNormalized > 0.99f){
			CompleteAnyOnChaos();
		}
		switch(activeSceneName){
			case "ZortaganeMapOlan":
				CompleteZortagene();
				break;
			case "YozgatMapOlan":
				CompleteYozgat();
				break;
		}
    }

    private static void SpiderMimic_OnMimicFound_C(SpiderMimic obj)
    {
        mimicsFound++;
		Debug.Log($"bulunmus mimic sayisi: {mimicsFound}");
		// The equality checks match only the exact counts. Ten awards the first achievement and
		// returns, twenty awards the second, and later finds award nothing.
		if(mimicsFound == 10){
			SpiderMimic10();
			return;
		}
		if(mimicsFound == 20){
			SpiderMimic20();
		}
    }

    static void OnMapChanged(){
		mimicsFound = 0;
		Debug.Log("mimicler resetlendi!");
	}



	//public api
	//intro stuff
	public static void WelcomeToLonderverse(){
		GiveAchievement(AchievementName.ACH_WELCOME_LONDERVERSE);
	}

	public static void AllCollectiblesFoundOnZortagene(){
		GiveAchievement(AchievementName.ACH_COLLECTIBLES_ZORTAGENE);
	}
	public static void AllCollectiblesFoundOnYozgat(){
		GiveAchievement(AchievementName.ACH_COLLECTIBLES_YOZGAT);
	}

	public static void CompleteAnyOnChaos(){
		GiveAchievement(AchievementName.ACH_COMPLETE_CHAOS);
	}

	public static void CompleteZortagene(){
		GiveAchievement(AchievementName.ACH_COMPLETE_ZORTAGENE);
	}
	public static void CompleteYozgat(){
		GiveAchievement(AchievementName.ACH_COMPLETE_YOZGAT);
	}

	public static void BowlingStrike(){
		GiveAchievement(AchievementName.ACH_STRIKE);
	}

	public static void SpiderMimic10(){
		GiveAchievement(AchievementName.ACH_SPIDERMIMIC10);
	}
	public static void SpiderMimic20(){
		GiveAchievement(AchievementName.ACH_SPIDERMIMIC20);
	}

	public static void TheThirdHoop(){
		GiveAchievement(AchievementName.ACH_THETHIRDHOOP);
	}

	public static void TreasureHunting(){
		GiveAchievement(AchievementName.ACH_TREAUSREHUNTING);
	}







	static void GiveAchievement(string name){
		// SetAchievement runs inside the log string, so its bool result is printed. StoreStats
		// then sends the change.
		Debug.Log($"{name} achievementi veriliyor... Verildi mi ? :{SteamUserStats.SetAchievement(name)}");
		SteamUserStats.StoreStats();
	}
}
/// <summary>
/// Each value equals its constant's name. These strings are the API names handed to SetAchievement.
/// </summary>
public static class AchievementName{
	public const string ACH_WELCOME_LONDERVERSE = "ACH_WELCOME_LONDERVERSE";

	public const string ACH_COLLECTIBLES_ZORTAGENE = "ACH_COLLECTIBLES_ZORTAGENE";
	public const string ACH_COLLECTIBLES_YOZGAT = "ACH_COLLECTIBLES_YOZGAT";

	public const string ACH_COMPLETE_CHAOS = "ACH_COMPLETE_CHAOS";
	public const string ACH_COMPLETE_ZORTAGENE = "ACH_COMPLETE_ZORTAGENE";
	public const string ACH_COMPLETE_YOZGAT = "ACH_COMPLETE_YOZGAT";

	public const string ACH_STRIKE = "ACH_STRIKE";

	public const string ACH_SPIDERMIMIC10 = "ACH_SPIDERMIMIC10";
	public const string ACH_SPIDERMIMIC20 = "ACH_SPIDERMIMIC20";

	public const string ACH_THETHIRDHOOP = "ACH_THETHIRDHOOP";

	public const string ACH_TREAUSREHUNTING = "ACH_TREAUSREHUNTING";
}
