// Stand-in for the game's server: each command's answer, the fields its client handler reads, from the record.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	static class Commands
	{
		/// <summary>The last PvP match the server started.</summary>
		static int s_LastMatchID;

		/// <summary>success plus what the command's handler reads; commands not named here change nothing and just succeed.</summary>
		public static JObject Answer(string cmd, JObject request)
		{
			if (cmd == "user.create")
				return Create();
			JObject decided = null;
			if (Server.Record != null && Server.Record.pending.TryGetValue(cmd, out decided))
				Server.Record.pending.Remove(cmd);
			// A refusal that the server decided changes nothing in the record.
			if (decided != null && (bool?)decided["success"] == false)
				return decided;
			if (cmd == "user.login")
			{
				JObject login = Login(request);
				if (decided != null)
					login.Merge(decided);
				return login;
			}
			JObject answer = new JObject { { "success", true } };
			long now = Server.Now();
			if (cmd == "village.getTime")
			{
				answer["DBTime"] = now;
				return answer;
			}
			PlayerRecord player = Server.Record;
			if (player == null)
				return new JObject { { "success", false }, { "error", "invalid session" } };
			switch (cmd)
			{
				case "village.getDailyRewardTest":
					answer["remainingSecsUntilNextDay"] = 86400 - now % 86400;
					break;
				case "dungeon.getDungeonInfo":
				case "dungeon.battleOver":
					if (player.dungeonInfo != null)
						answer["dungeonInfo"] = player.dungeonInfo;
					break;
				case "quest.getSideQuests":
					answer["userSideQuests"] = new JArray(player.sideQuests);
					break;
				case "village.doResetableAction":
					player.resetTimers[(int)request["resetActionType"]] = now;
					answer["resetTimers"] = ResetTimers(player);
					break;
				case "village.getResetableTimers":
					answer["resetTimers"] = ResetTimers(player);
					break;
				case "dev.addKey":
					AddKeys(player, answer, new Dictionary<int, int> { { (int)request["keyID"], (int)request["quantity"] } });
					break;
				case "dev.addKeys":
					Dictionary<int, int> keys = new Dictionary<int, int>();
					foreach (JToken key in request["keys"])
						keys[(int)key] = keys.ContainsKey((int)key) ? keys[(int)key] + 1 : 1;
					AddKeys(player, answer, keys);
					break;
				case "dev.addKeysWithQuantities":
					AddKeys(player, answer, request["keys"].ToObject<Dictionary<int, int>>());
					break;
				case "village.giveUserExp":
					player.exp += (long)request["amount"];
					answer["userExpAdded"] = new JArray((long)request["amount"]);
					break;
				case "user.changeName":
				case "user.changeNameWithCost":
					player.username = (string)request["userName"];
					break;
				case "user.getProfile":
					if ((int)request["targetUserID"] == player.userID)
					{
						answer["username"] = player.username;
						answer["unitData"] = JObject.FromObject(player.units);
						answer["pets"] = new JArray(player.pets.Values);
					}
					break;
				case "event.diceRollHero":
					// The die rolls the first of the player's heroes that the team doesn't hold, and is spent.
					foreach (int unitID in player.units.Keys)
						if (!request["selectedUnitIDs"].ToObject<List<int>>().Contains(unitID))
						{
							answer["unitID"] = unitID;
							break;
						}
					if (player.items.ContainsKey((int)request["usedItemID"]))
						player.items[(int)request["usedItemID"]]--;
					break;
				case "event.getLeaderboardRanking":
					// The player is the only one the server scores: points on the board rank the player, and the player's guild, first.
					int points;
					if (player.eventPoints.TryGetValue((string)request["eventID"], out points) && points > 0)
					{
						answer["userRanking"] = new JObject { { "userID", player.userID }, { "username", player.username }, { "rank", 1 }, { "points", points } };
						if (player.guild != null)
							answer["guildRanking"] = new JObject { { "guildID", player.guild["guildID"] }, { "name", player.guild["name"] }, { "rank", 1 }, { "points", points } };
					}
					break;
				case "user.changeAvatar":
					player.avatarClassID = (int)request["classID"];
					break;
				case "battle.battleOver":
					foreach (JToken f in request["friendship"] ?? new JArray())
					{
						JToken kept = player.friends.Find(k => (int)k["classID1"] == (int)f["classID1"] && (int)k["classID2"] == (int)f["classID2"]);
						if (kept == null)
							player.friends.Add(new JObject { { "classID1", f["classID1"] }, { "classID2", f["classID2"] }, { "exp", f["exp"] } });
						else
							kept["exp"] = (int)kept["exp"] + (int)f["exp"];
					}
					break;
				case "pvp.startMatch":
					answer["pvpID"] = ++s_LastMatchID;
					break;
				case "battle.battleStart":
					answer["battleOverKey"] = Guid.NewGuid().ToString("N");
					break;
				case "mail.getMail":
					answer["mail"] = new JArray(player.mail);
					break;
				case "mail.getMailEx":
					answer["mails"] = new JArray(player.mailsEx);
					break;
				case "guild.create":
					player.guild = new JObject { { "guildID", 1000 + player.userID }, { "name", request["name"] }, { "guildType", request["guildType"] }, { "description", request["description"] },
						{ "language", request["language"] }, { "flag", request["flag"] }, { "flagColour", request["flagColour"] }, { "minPlayerLevel", request["minPlayerLevel"] },
						{ "guildTitanID", request["titanID"] }, { "currentTitanLvl", 1 }, { "level", 1 }, { "numMembers", 1 } };
					player.guildMembers = new JArray(new JObject { { "userID", player.userID }, { "username", player.username }, { "rank", (int)GuildRank.GuildLeader }, { "joinedTimestamp", now } });
					player.guildChat.Clear();
					answer["guildID"] = player.guild["guildID"];
					break;
				case "guild.getGuildInfo":
					if (player.guild != null)
					{
						answer["guildInfo"] = player.guild;
						answer["guildMembers"] = player.guildMembers;
						if ((bool)request["getChat"])
							answer["msgs"] = new JArray(player.guildChat);
					}
					break;
				case "pvp.getBrawl":
					if (player.brawl != null)
						answer["brawl"] = player.brawl;
					break;
				case "guild_list.browse":
					answer["guildList"] = player.otherGuilds;
					break;
				case "guild.getOtherGuildInfo":
				case "guild.joinOpenGuild":
					foreach (JToken other in player.otherGuilds)
						if ((int)other["guildID"] == (int)request["guildID"])
						{
							answer["guildInfo"] = other;
							if (cmd == "guild.getOtherGuildInfo")
							{
								answer["guildMembers"] = other["guildMembers"];
								break;
							}
							player.guild = (JObject)other.DeepClone();
							player.guildMembers = new JArray(new JObject { { "userID", player.userID }, { "username", player.username }, { "rank", (int)GuildRank.Scholar }, { "joinedTimestamp", now } });
							answer["joinedGuildID"] = other["guildID"];
						}
					break;
				case "guild.leave":
					player.guild = null;
					break;
				case "guild_chat.sendMsg":
					player.guildChat.Add(new JObject { { "msgNum", player.guildChat.Count + 1 }, { "userID", player.userID }, { "username", player.username }, { "msg", request["msg"] }, { "ts", now } }.ToString());
					answer["msgs"] = new JArray(player.guildChat);
					break;
				case "mail.setMailRead":
					ReadMail(player, answer, (int)request["userMailID"], now);
					break;
				case "village.consumeUnitEXPItemsWithQuantities":
					JArray removed = new JArray();
					foreach (KeyValuePair<int, int> item in request["items"].ToObject<Dictionary<int, int>>())
					{
						player.items[item.Key] = (player.items.ContainsKey(item.Key) ? player.items[item.Key] : 0) - item.Value;
						removed.Add(new JObject { { "itemID", item.Key }, { "quantity", item.Value } });
					}
					answer["removedItems"] = removed;
					break;
				case "village.getUserGachaItems":
					answer["gachaItems"] = player.gachaItems;
					break;
				case "village.sellPetMulti":
					foreach (JToken petID in request["petIDs"])
						player.pets.Remove((int)petID);
					answer["petsRemoved"] = request["petIDs"];
					break;
				case "village.equipPetMulti":
				case "village.unequipPetMulti":
					JObject pet = player.pets[(int)request["petID"]];
					bool equip = cmd == "village.equipPetMulti";
					pet["unitID"] = equip ? (int)request["unitID"] : 0;
					if (equip)
						answer["petEquipped"] = pet;
					else
					{
						pet["active"] = false;
						answer["petsUnequipped"] = new JArray(new JObject { { "petID", pet["petID"] }, { "unitID", request["unitID"] } });
					}
					break;
			}
			if (decided != null)
			{
				answer.Merge(decided);
				// A pull the server decided is kept in the record of pulled prizes.
				string pulled = (string)answer.SelectToken("gacha.gachaItemListID");
				if (pulled != null)
					player.gachaItems[pulled] = new JObject { { "quantity", ((int?)player.gachaItems[pulled]?["quantity"] ?? 0) + 1 } };
			}
			return answer;
		}

		/// <summary>A new account replaces the one held (its ID follows the last); the client keeps ID and pass.</summary>
		static JObject Create()
		{
			int id = Server.Record == null ? 1 : Server.Record.userID + 1;
			Server.Record = new PlayerRecord { userID = id, pass = Guid.NewGuid().ToString("N"), username = "Player" + id, creationTimestamp = Server.Now() };
			return new JObject
			{
				{ "success", true }, { "loginType", 0 }, { "userID", id }, { "pass", Server.Record.pass },
				{ "flarePlatformUserID", "" }, { "flarePass", "" }, { "abTest", "" }
			};
		}

		static JObject Login(JObject request)
		{
			PlayerRecord p = Server.Record;
			if (p == null || p.userID != (int)request["userID"] || p.pass != (string)request["pass"])
				return new JObject { { "success", false }, { "error", "invalid login" } };
			JObject user = new JObject
			{
				{ "userID", p.userID }, { "username", p.username }, { "exp", p.exp }, { "creationTimestamp", p.creationTimestamp },
				{ "currency", JObject.FromObject(p.currency) }, { "items", JObject.FromObject(p.items) }, { "keys", JObject.FromObject(p.keys) },
				{ "units", JObject.FromObject(p.units) }, { "pets", JObject.FromObject(p.pets) }, { "friends", new JArray(p.friends) }, { "dailyShopHero", p.dailyShopHero }
			};
			JObject stats = new JObject { { "avatarClassID", p.avatarClassID }, { "strongestHeroClassID", p.strongestHeroClassID } };
			return new JObject { { "success", true }, { "DBTime", Server.Now() }, { "userData", user }, { "stats", stats }, { "schedule", p.schedule }, { "guildInfo", p.guild },
				{ "guild_chat_update_time", p.guildChatUpdateTime }, { "guild_activity_log_update_time", p.guildActivityLogUpdateTime }, { "dungeonInfo", p.dungeonInfo } };
		}

		static JArray ResetTimers(PlayerRecord player)
		{
			JArray timers = new JArray();
			foreach (KeyValuePair<int, long> t in player.resetTimers)
				timers.Add(new JObject { { "ID", t.Key }, { "lastResetTS", t.Value } });
			return timers;
		}

		/// <summary>The held mail is stamped read and what it carries goes to the player: the new currency totals and the items added.</summary>
		static void ReadMail(PlayerRecord player, JObject answer, int userMailID, long now)
		{
			JObject mail = player.mail.Find(m => (int)m["userMailID"] == userMailID && ((long?)m["readTS"] ?? 0) <= 0);
			if (mail == null)
				return;
			mail["readTS"] = now;
			if (mail["currencies"] != null)
				foreach (KeyValuePair<int, long> c in mail["currencies"].ToObject<Dictionary<int, long>>())
					player.currency[c.Key] = (player.currency.ContainsKey(c.Key) ? player.currency[c.Key] : 0) + c.Value;
			answer["currency"] = JObject.FromObject(player.currency);
			JArray added = new JArray();
			foreach (JToken item in mail["items"] ?? new JArray())
			{
				int id = (int)item["itemID"], qty = (int)item["quantity"];
				player.items[id] = (player.items.ContainsKey(id) ? player.items[id] : 0) + qty;
				added.Add(new JObject { { "itemID", id }, { "quantity", qty } });
			}
			answer["itemsAdded"] = added;
		}

		/// <summary>keysAdded names each key once per unit added.</summary>
		static void AddKeys(PlayerRecord player, JObject answer, Dictionary<int, int> keys)
		{
			JArray added = new JArray();
			foreach (KeyValuePair<int, int> k in keys)
			{
				player.keys[k.Key] = (player.keys.ContainsKey(k.Key) ? player.keys[k.Key] : 0) + k.Value;
				for (int i = 0; i < k.Value; i++)
					added.Add(k.Key);
			}
			answer["keysAdded"] = added;
		}
	}
}
