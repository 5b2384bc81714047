/*
 * Spawns bystander characters standing for other leaderboard players along the run. Each
 * DownloadedScores object polls one leaderboard on its own timer. Once per 20-unit distance chunk,
 * CheckShouldSpawnNextDancer picks a friend or an unused global daily player whose distance fits
 * that chunk. It then builds that player's head, body and legs slices plus a name tag. Update
 * creates and animates the spawned characters, and removes them when the player's chunk changes.
 * Bodies are frozen to kinematic while levelBackAmount is at least 1, and FixedUpdate then skips
 * their physics.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class OtherPlayers : MonoBehaviour {
	public int maxDistanceBetweenPlayers;

	public Vector3 nameTagOffset;
	public Vector3 topScoreOffset = new Vector3(-0.425f, 0.075f, 0f);
	
	public float nameTagFontSize = 0.25f;
	
	public float topScoreSmoothTime = 0.1f;

	List<OtherPlayer> otherPlayers = new List<OtherPlayer>();

	public class OtherPlayer {
		public Vector3 pos;
		public Quaternion rotation;
		public int bestScore;
		public int spawnedAtDistance;

		public FontRenderer nameTag;

		public HeadSlice head;
		public BodySlice body;
		public BiPed legs;
	}

	/// <summary>
	/// Moves every tracked player's stored position, whole body and name tag by the same vector,
	/// keeping them consistent with each other.
	/// </summary>
	public void Offset(Vector3 offset) {
		for (int i = 0; i < otherPlayers.Count; i++) {
			var otherPlayer = otherPlayers[i];
			if (otherPlayer != null) {
				otherPlayer.pos += offset;
				otherPlayer.legs.MoveWholeBody(offset);
				otherPlayer.nameTag.transform.position += offset;
			}
		}
	}

	/// <summary>
	/// Holds one leaderboard's latest download and the timer for the next.
	/// </summary>
	public class DownloadedScores {
		public int leaderboardIndex;
		public int consecutiveFails = 0;
		/// <summary>
		/// Seconds until the next request. A negative value means a request is in flight, and the
		/// countdown stops until its callback sets a new delay.
		/// </summary>
		public float downloadInTime = 1f;

		public int localPlayerRank = -1;
		
		public Leaderboards.PlayerScope playerScope;
		public Leaderboards.TimeScope timeScope;

		public ScoresRequest mostRecentRequest = null;
		public PlayerScore[] mostRecentScores = null;
		
		public int numScores {
			get {
				return mostRecentRequest == null ? 0 : mostRecentRequest.numScores;
			}
		}

		/// <summary>
		/// Out-of-range keys, or no data yet, return a default PlayerScore rather than throwing.
		/// </summary>
		public PlayerScore this[int key] {
			get {
				if (mostRecentScores != null && mostRecentRequest != null && key >= 0 && key < mostRecentRequest.numScores) {
					return mostRecentScores[key];
				}
				else {
					return default;
				}
			}
		}

		public Queue<ulong> recentlyUsedPlayers = new Queue<ulong>(100);

		/// <summary>
		/// Returns the last matching entry in list order. When nothing matches, the result keeps a
		/// score of 0, which callers treat as not found.
		/// </summary>
		public PlayerScore GetNextUnusedUnfriendlyPlayerWithScoreInRange(int minScore, int maxScore) {
			PlayerScore found = new PlayerScore();
			int lowestScore = int.MaxValue;
			int highestScore = 0;
			for (int scoreIndex = numScores - 1; scoreIndex >= 0; scoreIndex--) {
				var score = this[scoreIndex];
				if (score.isFriend == 0) {
					lowestScore = Mathf.Min(lowestScore, score.score);
					highestScore = Mathf.Max(highestScore, score.score);	
				}
			}
			// When non-friend scores span less than 40, the requested range is dropped and any
			// non-friend qualifies. With no non-friends at all, lowest stays int.MaxValue and the
			// range becomes [0, 1).
			if (highestScore - lowestScore < 40) {
				minScore = 0;
				maxScore = highestScore + 1;
			}
			for (int scoreIndex = numScores - 1; scoreIndex >= 0; scoreIndex--) {
				var score = this[scoreIndex];
				if (score.isFriend == 0 && score.score >= minScore && score.score < maxScore && !recentlyUsedPlayers.Contains(score.playerId.hash)) {
					var context = new PlayerContext(score.context);
					var best = context.bestScore;
					// Players whose own recorded best is 10 or less are skipped.
					if (best > 10) {
						found = score;
						break;
					}
				}
			}
			return found;
		}
		/// <summary>
		/// Remembers roughly the last 100 players so they are not picked again. An id already in
		/// the queue is not added twice.
		/// </summary>
		public void PlayerUsed(ulong playerId) {
			if (recentlyUsedPlayers.Count > 100) {
				recentlyUsedPlayers.Dequeue();
			}
			if (!recentlyUsedPlayers.Contains(playerId)) {
				recentlyUsedPlayers.Enqueue(playerId);	
			}
		}

		/// <summary>
		/// Returns the last friend in list order whose score is strictly above betterThan, or a
		/// default score of 0.
		/// </summary>
		public PlayerScore GetFriendPlayerWithSuperiorScore(int betterThan) {
			if (mostRecentRequest != null) {
				for (int scoreIndex = mostRecentRequest.numScores - 1; scoreIndex >= 0; scoreIndex--) {
					var score = this.mostRecentScores[scoreIndex];
					if (score.score > betterThan && score.isFriend == 1) {
						return score;
					}
				}
			}
			return default;
		}

		public void Update() {
			if (downloadInTime >= 0f) {
				downloadInTime -= Game.unscaledDeltaTime;
				if (downloadInTime < 0f) {
					// Without authentication the timer is set to 0, so the request is retried on
					// the next call.
					if (!Leaderboards.IsAuthenticated) {
						downloadInTime = 0f;
					}
					else {
						downloadInTime = -1f;
						int rankToGet = 1;
						int numScoresToGet = 1;
					
						// The first request fetches only rank 1, to learn the local player's rank.
						// Later requests fetch 50 entries starting 40 ranks above it: rank 100
						// gives ranks 60 to 109.
						if (localPlayerRank >= 0) {
							rankToGet = Mathf.Max(1, localPlayerRank - 40);
							numScoresToGet = 50;
						}
						
						// numScoresToGet is captured, so the callback knows which kind of request
						// it answers. Only 50-entry results are stored, and the rank probe
						// schedules the real request 0.5 s later.
						Leaderboards.DownloadScores(leaderboardIndex, timeScope, playerScope, rankToGet, numScoresToGet, (request, scores) => {
							downloadInTime = 60f;
							if (request.numScores > 0) {
								localPlayerRank = request.localPlayerScore.rank;
								if (numScoresToGet == 1) {
									downloadInTime = 0.5f;
								}
								else {
									mostRecentRequest = request;
									mostRecentScores = scores;
								}
								consecutiveFails = 0;
							}
							else {
								consecutiveFails++;
								// Empty results back off by 5 s per consecutive failure, capped at
								// 25 s. Success refreshes after 60 s.
								downloadInTime = Mathf.Min(consecutiveFails, 5) * 5f;
							}
						});
					}
				}
			}
		}
	}
	
	DownloadedScores globalDailyDistances = new DownloadedScores() { leaderboardIndex = Leaderboards.DistanceReached, playerScope = Leaderboards.PlayerScope.Global,  timeScope = Leaderboards.TimeScope.Today};
	DownloadedScores friendsAlltimeDistances = new DownloadedScores() { leaderboardIndex = Leaderboards.DistanceReached, playerScope = Leaderboards.PlayerScope.Friends, timeScope = Leaderboards.TimeScope.AllTime};
	DownloadedScores friendsAlltimeTopScores = new DownloadedScores() { leaderboardIndex = Leaderboards.Scores, playerScope = Leaderboards.PlayerScope.Friends, timeScope = Leaderboards.TimeScope.AllTime};

	public void UpdateScores() {
		globalDailyDistances.Update();
		friendsAlltimeDistances.Update();
	}
	
	public class TopScoreDisplay {
		public int score;
		public float originalZPos;
		public FontRenderer font;
		public Vector3 smoothVel = Vector3.zero;
	}
	List<TopScoreDisplay> topScoreDisplays = new List<TopScoreDisplay>();


	int lastDancerPlayerSpawnedInChunk = -1;
	PlayerScore lastSpawnedFriend = new PlayerScore();
	/// <summary>
	/// lastDancerPlayerSpawnedInChunk is set only on a successful spawn, so a chunk with no
	/// suitable player is retried on each call.
	/// </summary>
	public void CheckShouldSpawnNextDancer() {
		if (BiPed.Instance != null) {
			const int chunkDistance = 20;
			int scoreForStartingAtDistance = Inventory.Instance.DistanceReached.Value;
			int spawnInChunk = Inventory.Instance.DistanceReached.Value / chunkDistance;
			
			if (spawnInChunk != lastDancerPlayerSpawnedInChunk) {
				PlayerScore scoreFound = new PlayerScore();
				// The threshold is the higher of 40 below the current distance and the last
				// spawned friend's score, so friends appear in rising order.
				var friendScoreFound = friendsAlltimeDistances.GetFriendPlayerWithSuperiorScore(Mathf.Max(scoreForStartingAtDistance - chunkDistance * 2, lastSpawnedFriend.score));

				// The friend is used only if their distance ends before the next chunk. Otherwise
				// a global daily player within two chunks is used: at distance 65 (chunk 3), a
				// friend at 70 is taken, but one at 90 gives way to a search over [20, 100).
				if (friendScoreFound.score == 0 || friendScoreFound.score >= (spawnInChunk + 1) * chunkDistance) {
					var scoreFound_ = globalDailyDistances.
						GetNextUnusedUnfriendlyPlayerWithScoreInRange(
								(spawnInChunk - 2) * chunkDistance,
								(spawnInChunk + 2) * chunkDistance
							);
					if (scoreFound_.score > 0) {
						scoreFound = scoreFound_;
						globalDailyDistances.PlayerUsed(scoreFound.playerId.hash);
					}
				}
				else {
					scoreFound = friendScoreFound;
				}

				if (scoreFound.score > 0) {
					if (scoreFound.isFriend == 1) {
						lastSpawnedFriend = scoreFound;
					}
					lastDancerPlayerSpawnedInChunk = spawnInChunk;
					var context = new PlayerContext(scoreFound.context);

					var head = CharacterProperties.GetCharacterProperties(context.head);
					var body = CharacterProperties.GetCharacterProperties(context.body);
					var legs = CharacterProperties.GetCharacterProperties(context.legs);

					// apply default character if the desired client doesn't have this character unlocked
					if (head == null) {
						head = CharacterProperties.GetCharacterProperties(0);
					}
					if (body == null) {
						body = CharacterProperties.GetCharacterProperties(0);
					}
					if (legs == null) {
						legs = CharacterProperties.GetCharacterProperties(0);
					}

					OtherPlayer player = new OtherPlayer();
					// Places the player 12 units into the chunk: chunk 3 gives distance 72. This
					// is converted to scene z and jittered by up to ±1.
					player.spawnedAtDistance = spawnInChunk * chunkDistance + chunkDistance / 2 + 2;

					Vector3 pos = Vector3.zero;
					pos.z = player.spawnedAtDistance - Game.Instance.distanceReachedAtStartScene;
					pos.x = -1f;
					pos.z += UnityEngine.Random.Range(-1f, 1f);
					player.pos = pos;
					player.rotation = Quaternion.Euler(0, 90f, 0f);

					// The three slices are cross-linked through the legs so they assemble as one
					// character. They are marked as zoomed-in bystanders.
					player.head = CharacterSlice.CreateSlice(head.head, context.isFemale) as HeadSlice;
					player.body = CharacterSlice.CreateSlice(body.body, context.isFemale) as BodySlice;
					player.legs = CharacterSlice.CreateSlice(legs.legs, context.isFemale) as BiPed;
					player.legs.forcedHeadSlice = player.head;
					player.head.forcedBiPedConnection = player.legs;
					player.legs.forcedBodySlice = player.body;
					player.body.forcedBiPedConnection = player.legs;

					player.head.zoomedInAmount = 1f;
					player.body.zoomedInAmount = 1f;
					player.legs.zoomedInAmount = 1f;

					player.head.isBystander = true;
					player.body.isBystander = true;
					player.legs.isBystander = true;

					// The tag sits on UI_World3D, shows the name above the best score, and is
					// turned 180° from the body.
					var nameTagGo = new GameObject("NameTag", typeof(FontRenderer));
					nameTagGo.layer = (int)Layers.UI_World3D;
					player.nameTag = nameTagGo.GetComponent<FontRenderer>();
					player.nameTag.SetActualText(scoreFound.displayName.asString + "\n" + Strings.OtherPlayerTopScoreFormat.Formated(context.bestScore));
					player.nameTag.alignment = new Vector3(0.5f, 1f, 0.5f);
					player.nameTag.fontSize = nameTagFontSize;
					nameTagGo.transform.position = pos + nameTagOffset;
					nameTagGo.transform.rotation = player.rotation * Quaternion.Euler(0, 180, 0);

					otherPlayers.Add(player);
				}

			}
		}
		
	}


	void Update() {
		
		
		
		// Once levelBackAmount reaches 1 no polling, culling or animation runs, and the characters
		// are only frozen.
		if (Game.Instance.levelBackAmount < 1f) {
			
			UpdateScores();
			
			const int chunkDistance = 20;
			
			for (var index = 0; index < otherPlayers.Count; index++) {
				var otherPlayer = otherPlayers[index];
				// A player is removed once its spawn chunk no longer matches the current one.
				// index-- keeps the next element from being skipped after RemoveAt.
				if (otherPlayer.spawnedAtDistance / chunkDistance != Inventory.Instance.DistanceReached.Value / chunkDistance) {
					
					otherPlayer.head.Destroy();
					otherPlayer.body.Destroy();
					otherPlayer.legs.Destroy();

					Destroy(otherPlayer.nameTag.gameObject);
					otherPlayers.RemoveAt(index);
					index--;
					continue;
				}
				
				// Called every frame, with legs before body and head.
				otherPlayer.legs.AttemptCreation(otherPlayer.pos, otherPlayer.rotation);
				otherPlayer.body.AttemptCreation(otherPlayer.pos, otherPlayer.rotation);
				otherPlayer.head.AttemptCreation(otherPlayer.pos, otherPlayer.rotation);

				{
					var otherCharacter = otherPlayer.head.Head;
					if (otherCharacter != null) {
						// Once the head exists, the tag follows it, raised by that character's own
						// nameTagHeightOffset.
						otherPlayer.nameTag.transform.position = otherCharacter.transform.TransformPoint(nameTagOffset + Vector3.forward * otherPlayer.head.properties.nameTagHeightOffset);
						otherPlayer.nameTag.fontSize = nameTagFontSize;
					}
				}
			}
			for (int index = 0; index < otherPlayers.Count; index++) {
				var otherPlayer = otherPlayers[index];
				foreach (var part in otherPlayer.legs.allBodies) {
					// While active, only the feet are kinematic. Then body properties are applied
					// to every character before any of them updates.
					part.isKinematic = part.IsFoot;
				}
				otherPlayer.legs.UpdateBodyProperties();
				otherPlayer.body.UpdateBodyProperties();
				otherPlayer.head.UpdateBodyProperties();
			}
			for (int index = 0; index < otherPlayers.Count; index++) {
				var otherPlayer = otherPlayers[index];
				otherPlayer.legs.Update();
				otherPlayer.body.Update();
				otherPlayer.head.Update();

			}

			bool noScoreYet = Score.effectiveScore == 0;
			
			for (int index = topScoreDisplays.Count-1; index >= 0; index--) {
				var topScoreDisplay = topScoreDisplays[index];
				// Top-score labels are removed when the score is still 0 or when they fall more
				// than 20 units behind the player.
				if (noScoreYet || topScoreDisplay.font.transform.position.z < BiPed.InstancePos.z - 20f) {
					Destroy(topScoreDisplay.font.gameObject);
					topScoreDisplays.RemoveAt(index);
					continue;
				}
				
				topScoreDisplay.font.transform.position = Vector3.SmoothDamp(topScoreDisplay.font.transform.position, topScoreOffset + Vector3.forward * topScoreDisplay.originalZPos , ref topScoreDisplay.smoothVel, topScoreSmoothTime);
				
			}
			
		}
		else {
			for (int index = 0; index < otherPlayers.Count; index++) {
				var otherPlayer = otherPlayers[index];
				foreach (var part in otherPlayer.legs.allBodies) {
					part.isKinematic = true;
				}
			}
		}
	}

	void FixedUpdate() {
		for (int index = 0; index < otherPlayers.Count; index++) {
			var otherPlayer = otherPlayers[index];

			// The first leg body's isKinematic stands in for the whole character: while the else
			// branch of Update freezes them all, physics is skipped. With no bodies, physics still
			// runs.
			var enumerator = otherPlayer.legs.allBodies.GetEnumerator();
			bool runsCode = true;
			if (enumerator.MoveNext()) {
				runsCode = !enumerator.Current.isKinematic;
			}
			if (runsCode) {
				otherPlayer.legs.FixedUpdate();
				otherPlayer.body.FixedUpdate();
				otherPlayer.head.FixedUpdate();
			}
		}
	}


	
}
