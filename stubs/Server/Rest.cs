// Stand-in for the game's REST API (routes under {base}api/): answers computed from the in-memory
// accounts; errors are a non-2xx status with {"message": ...}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace StandInServer
{
    internal static class Rest
    {
        public const string WrongCredentials = "Wrong credentials provided!";

        public static async Task Handle(HttpContext ctx)
        {
            var path = ((ctx.Request.RouteValues["rest"] as string) ?? "").Trim('/');
            var body = await J.Body(ctx);
            string auth = ctx.Request.Headers["Authorization"].ToString();
            string token = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : null;
            int page;
            if (!int.TryParse(ctx.Request.Query["page"].ToString(), out page)) page = 1;
            Reply reply;
            try
            {
                lock (GameServer.Gate) reply = Route(ctx.Request.Method.ToUpperInvariant(), path.Split('/'), body, token, page);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[server] " + ctx.Request.Method + " " + path + ": " + e);
                reply = Reply.Err(500, "Internal error");
            }
            await J.Write(ctx, reply);
        }

        static Reply Route(string method, string[] p, string body, string token, int page)
        {
            var store = GameServer.Accounts;
            var json = J.Obj(body);
            string route = string.Join("/", p);

            // ---- open routes ----
            if (method == "GET" && route == "game/settings")
                return Reply.Ok(new { GAME_VERSION = GameServer.GameVersion, GAME_DISABLED = GameServer.GameDisabled, DAILY_QUEST_MASK_BONUS = GameServer.DailyQuestMaskBonus, WITHDRAW_MINIMUM = GameServer.WithdrawMinimum });
            if (method == "POST" && route == "account/register") return Register(json);
            if (method == "POST" && route == "account/login")
            {
                var acc = store.ByEmail(J.Str(json, "email"));
                if (acc == null || acc.Password != (J.Str(json, "password") ?? "").Trim()) return Reply.Err(401, WrongCredentials);
                return Reply.Ok(new { message = "Logged in", item = store.Issue(acc) });
            }
            if (method == "POST" && route == "account/refresh")
            {
                var item = store.Refresh(J.Str(json, "refresh_token"));
                return item == null ? Reply.Err(401, "Invalid refresh token") : Reply.Ok(new { message = "Refreshed", item = item });
            }

            // ---- logged-in routes ----
            var a = store.ByToken(token);
            if (a == null) return Reply.Err(401, "Unauthorized");

            if (p[0] == "users" && p.Length == 2 && method == "GET")
            {
                if (p[1] == BattleRoom.BotId) return Reply.Ok(new { item = BattleRoom.BotProfile() });
                var other = store.ById_(p[1]);
                return other == null ? Reply.Err(404, "User not found") : Reply.Ok(new { item = store.Profile(other) });
            }
            if (method == "GET" && route == "top/earners") return Leaderboard(a);
            if (method == "GET" && route == "game/avatars") return Reply.Ok(new { userId = "", items = Avatars() });

            if (p[0] != "account") return Reply.Err(404, "Not found");

            switch (method + " " + route)
            {
                case "GET account/check": return Reply.Ok(new { message = "Ok", item = new { id = a.Id, username = a.Username } });
                case "GET account": return Reply.Ok(new { item = store.Profile(a) });
                case "PUT account": return UpdateAccount(a, json);
                case "POST account/avatar/mask":
                {
                    int tokenId;
                    int.TryParse(J.Str(json, "tokenId") ?? "", out tokenId);
                    var mask = a.Masks.FirstOrDefault(m => m.tokenId == tokenId);
                    if (mask == null) return Reply.Err(404, "Mask not owned");
                    a.Avatar = mask.image;
                    return Reply.Ok(new { item = store.Profile(a) });
                }
                case "GET account/energy":
                    store.Regen(a);
                    return Reply.Ok(new { item = a.Energy });
                case "PUT account/energy/use":
                {
                    store.Regen(a);
                    int amount = J.Int(json, "amount", GameServer.Data.Config.ENERGY_PER_DUNGEON);
                    if (amount < 0) return Reply.Err(400, "Bad amount");
                    if (a.Energy.energy < amount) return Reply.Err(400, "Not enough energy");
                    a.Energy.energy -= amount;
                    store.Regen(a);
                    return Reply.Ok(new { item = a.Energy });
                }
                case "PUT account/creatures/active":
                {
                    var id = J.Str(json, "id");
                    if (a.Creature(id) == null) return Reply.Err(404, "Creature not owned");
                    a.LobbyCreatureId = id;
                    return Reply.Ok(new { item = new { id = id } });
                }
                case "PUT account/creature":
                {
                    var c = a.Creature(J.Str(json, "id"));
                    if (c == null) return Reply.Err(404, "Creature not owned");
                    if (J.Has(json, "evolution")) c.evolution = Math.Clamp(J.Int(json, "evolution"), 1, 3);
                    if (J.Has(json, "experience")) c.experience = Math.Max(0, J.Int(json, "experience"));
                    if (J.Has(json, "level")) c.level = Math.Clamp(J.Int(json, "level"), 1, AccountStore.MaxLevel);
                    return Reply.Ok(new { item = c });
                }
                case "POST account/game/lobby_avatar":
                    a.LobbyAvatar = J.Str(json, "avatar") ?? "";
                    return Reply.Ok(new { item = new { avatar = a.LobbyAvatar } });
                case "GET account/inventory": return Reply.Ok(new { items = a.Inventory });
                case "GET account/quests/daily":
                    store.EnsureQuests(a);
                    return Reply.Ok(new { item = new { refreshAt = a.QuestsRefreshAt, quests = a.Quests } });
                case "POST account/quests/claim": return ClaimQuest(a, J.Str(json, "questId"));
                case "GET account/teams": return Reply.Ok(new { items = a.Teams });
                case "POST account/teams": return CreateTeam(a, J.StrList(json, "creatures") ?? new List<string>());
                case "GET account/withdrawals": return Withdrawals(a, page);
                case "POST account/withdrawals": return AddWithdrawal(a, J.Int(json, "amount"));
                case "GET account/assets/masks": return Reply.Ok(new { userId = a.Id, items = a.Masks });
            }

            // account/creatures/{id}/upgrade
            if (method == "PUT" && p.Length == 4 && p[1] == "creatures" && p[3] == "upgrade") return Upgrade(a, p[2]);
            if (p.Length >= 3 && p[1] == "teams")
            {
                var team = a.Teams.FirstOrDefault(t => t.id == p[2]);
                if (team == null) return Reply.Err(404, "Team not found");
                if (p.Length == 4 && p[3] == "active" && method == "PUT")
                {
                    foreach (var t in a.Teams) t.isActive = t == team;
                    return Reply.Ok(new { id = team.id, isActive = true });
                }
                if (p.Length == 3 && method == "PUT")
                {
                    var ids = J.StrList(json, "creatures") ?? new List<string>();
                    var bad = CheckTeam(a, ids);
                    if (bad != null) return bad;
                    team.creatures = ids;
                    return Reply.Ok(team);
                }
                if (p.Length == 3 && method == "DELETE")
                {
                    if (team.isActive) return Reply.Err(400, "The active team can't be deleted");
                    a.Teams.Remove(team);
                    return Reply.Ok(new { message = "Team deleted", id = team.id });
                }
            }
            if (method == "DELETE" && p.Length == 3 && p[1] == "withdrawals")
            {
                var w = a.Withdrawals.FirstOrDefault(x => x.id == p[2]);
                if (w == null) return Reply.Err(404, "Withdrawal not found");
                store.UpdateWithdrawals(a);
                if (w.status != "pending") return Reply.Err(400, "Only pending withdrawals can be cancelled");
                a.Withdrawals.Remove(w);
                store.Grant(a, new ItemRow { itemId = ItemIds.TemporaryCurrency, id = "", amount = w.amount });
                return Reply.Ok(new { message = "Withdrawal removed", id = w.id });
            }
            return Reply.Err(404, "Not found");
        }

        static Reply Register(JsonObject json)
        {
            var email = (J.Str(json, "email") ?? "").Trim();
            var password = (J.Str(json, "password") ?? "").Trim();
            var username = (J.Str(json, "username") ?? "").Trim();
            int at = email.IndexOf('@');
            if (at <= 0 || at == email.Length - 1 || email.Contains(" ")) return Reply.Err(400, "Invalid email address");
            if (password.Length < 8) return Reply.Err(400, "The password needs at least 8 characters");
            if (username.Length < 3) return Reply.Err(400, "The username needs at least 3 characters");
            if (GameServer.Accounts.ByEmail(email) != null) return Reply.Err(409, "This email is already registered");
            if (GameServer.Accounts.ById.Values.Any(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase)))
                return Reply.Err(409, "This username is taken");
            var a = GameServer.Accounts.Create(email, password, username);
            return new Reply { Status = 201, Body = J.Ser(new { message = "Account created", item = new { id = a.Id } }) };
        }

        static Reply UpdateAccount(Account a, JsonObject json)
        {
            var store = GameServer.Accounts;
            if (J.Has(json, "username"))
            {
                var name = (J.Str(json, "username") ?? "").Trim();
                if (name.Length < 3) return Reply.Err(400, "The username needs at least 3 characters");
                if (store.ById.Values.Any(x => x != a && string.Equals(x.Username, name, StringComparison.OrdinalIgnoreCase)))
                    return Reply.Err(409, "This username is taken");
                a.Username = name;
            }
            if (!string.IsNullOrEmpty(J.Str(json, "avatar"))) a.Avatar = J.Str(json, "avatar");
            if (J.Has(json, "primaryCurrency")) store.SetCurrency(a, ItemIds.PrimaryCurrency, Math.Max(0, J.Int(json, "primaryCurrency")));
            if (J.Has(json, "secondaryCurrency")) store.SetCurrency(a, ItemIds.SecondaryCurrency, Math.Max(0, J.Int(json, "secondaryCurrency")));
            return Reply.Ok(new { item = store.Profile(a) });
        }

        static Reply Upgrade(Account a, string creatureId)
        {
            var store = GameServer.Accounts;
            var c = a.Creature(creatureId);
            if (c == null) return Reply.Err(404, "Creature not owned");
            if (c.level >= AccountStore.MaxLevel) return Reply.Err(400, "Max level reached");
            int need = AccountStore.ExpPerLevel * c.level;
            int price = AccountStore.PricePerLevel * c.level;
            if (c.experience < need) return Reply.Err(400, "Not enough experience");
            var currency = GameServer.Data.Config.UPGRADE_PRICE_CURRENCY_ID.ToString(CultureInfo.InvariantCulture);
            if (!store.Spend(a, currency, price)) return Reply.Err(400, "Not enough currency");
            c.experience -= need;
            c.level++;
            return Reply.Ok(new
            {
                item = new
                {
                    creature = new { id = c.id, level = c.level, experience = c.experience },
                    token = new { id = "", itemId = int.Parse(currency, CultureInfo.InvariantCulture), amount = store.Amount(a, currency) },
                }
            });
        }

        static Reply ClaimQuest(Account a, string questId)
        {
            var store = GameServer.Accounts;
            store.EnsureQuests(a);
            var q = a.Quests.FirstOrDefault(x => x.id == questId);
            if (q == null) return Reply.Err(404, "Quest not found");
            if (q.claimedAt > 0) return Reply.Err(400, "Reward already claimed");
            if (q.progress < q.goal) return Reply.Err(400, "Quest not finished");
            q.claimedAt = J.NowMs();
            var items = q.rewards.Select(r => new ItemRow
            {
                itemId = r.itemId, id = r.id,
                amount = a.HaveMask && r == q.rewards[0] ? (int)(r.amount * GameServer.DailyQuestMaskBonus) : r.amount,
            }).ToList();
            foreach (var i in items) store.Grant(a, i);
            return Reply.Ok(new { items = items });
        }

        static Reply CheckTeam(Account a, List<string> ids)
        {
            foreach (var id in ids)
                if (!string.IsNullOrEmpty(id) && a.Creature(id) == null) return Reply.Err(400, "Creature not owned: " + id);
            if (ids.Count > 3) return Reply.Err(400, "A team has at most 3 creatures");
            return null;
        }

        static Reply CreateTeam(Account a, List<string> ids)
        {
            if (a.Teams.Count >= 10) return Reply.Err(400, "You can't have more than 10 teams");
            var bad = CheckTeam(a, ids);
            if (bad != null) return bad;
            var team = new TeamRow { id = "t_" + J.NewId(8), isActive = a.Teams.Count == 0, creatures = ids };
            a.Teams.Add(team);
            return Reply.Ok(team);
        }

        static Reply Withdrawals(Account a, int page)
        {
            GameServer.Accounts.UpdateWithdrawals(a);
            const int perPage = 20;
            var all = a.Withdrawals.OrderByDescending(w => w.created_at, StringComparer.Ordinal).ToList();
            int last = Math.Max(1, (all.Count + perPage - 1) / perPage);
            page = Math.Clamp(page, 1, last);
            return Reply.Ok(new
            {
                meta = new { total = all.Count, per_page = perPage, current_page = page, last_page = last, first_page = 1 },
                data = all.Skip((page - 1) * perPage).Take(perPage).ToList(),
            });
        }

        static Reply AddWithdrawal(Account a, int amount)
        {
            var store = GameServer.Accounts;
            if (!a.HaveMask) return Reply.Err(403, "Only mask owners can withdraw");
            if (amount <= 0) return Reply.Err(400, "You can't withdraw zero");
            if (amount < GameServer.WithdrawMinimum) return Reply.Err(400, "You can't withdraw less than " + GameServer.WithdrawMinimum);
            if (!store.Spend(a, ItemIds.TemporaryCurrency, amount)) return Reply.Err(400, "Not enough tokens");
            var now = DateTime.UtcNow;
            var w = new WithdrawalRow
            {
                id = "w_" + J.NewId(8), amount = amount, wallet = "0x" + a.Id.Replace("u_", "").PadRight(40, '0').Substring(0, 40), status = "pending",
                created_at = now.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
                unlocks_at = now.AddDays(1).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture),
            };
            a.Withdrawals.Add(w);
            return Reply.Ok(w);
        }

        static Reply Leaderboard(Account me)
        {
            var ranked = GameServer.Accounts.ById.Values.OrderByDescending(x => x.Earnings).ThenBy(x => x.Username, StringComparer.Ordinal).ToList();
            return Reply.Ok(new
            {
                position = ranked.IndexOf(me) + 1,
                list = ranked.Take(50).Select(x => new { id = x.Id, username = x.Username, avatar = x.Avatar, earnings = x.Earnings }).ToList(),
            });
        }

        static List<AvatarRow> Avatars()
        {
            var list = new List<AvatarRow>();
            for (int i = 1; i <= 6; i++)
            {
                var url = GameServer.ImagesUrl + "avatar/" + i + ".png";
                list.Add(new AvatarRow { id = i.ToString(CultureInfo.InvariantCulture), tokenId = 0, name = "Avatar " + i, image = url, url = url });
            }
            return list;
        }

        // POST {base}translate {text, source, target} -> {"translatedText": "[target] text"}
        public static async Task Translate(HttpContext ctx)
        {
            var json = J.Obj(await J.Body(ctx));
            var text = J.Str(json, "text") ?? "";
            var target = J.Str(json, "target") ?? J.Str(json, "targetLanguage") ?? "en";
            await J.Write(ctx, Reply.Ok(new { translatedText = "[" + target + "] " + text }));
        }
    }
}
