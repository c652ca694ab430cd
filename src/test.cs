/*
 * Declares client-side Colyseus schema classes for a battle room and a lobby room, filled by
 * decoding the server's binary state patches. In each Type attribute, the number is the field
 * index and the string is the wire type. The decoder matches fields by index, so both must agree
 * with the server's definitions. BattleState nests Rules, a Player map and a ChatMessage list;
 * Players hold Creatures with stats, attributes and effects. LobbyState holds LobbyPlayers with
 * LobbyCreatures.
 */
using Colyseus.Schema;

public class BattleState : Schema {
    /// <summary>
    /// uint8 fields decode into byte, so round, stage and currentTurn range from 0 to 255.
    /// </summary>
    [Type(1, "uint8")]
    public byte round;

    [Type(2, "uint8")]
    public byte stage;

    [Type(3, "uint8")]
    public byte currentTurn;

    /// <summary>
    /// int16 is signed, so currentTurnTime can hold values below zero.
    /// </summary>
    [Type(4, "int16")]
    public short currentTurnTime;

    [Type(5, "string")]
    public string gameState;

    [Type(9, "boolean")]
    public bool betsLockedIn;

    /// <summary>
    /// The wire position comes from the index, not the declaration order, so rules is field 0 even
    /// though it is declared after field 9.
    /// </summary>
    [Type(0, "ref", typeof(Rules))]
    public Rules rules = new Rules();

    /// <summary>
    /// Collection and reference fields start as empty instances rather than null until the decoder
    /// fills them.
    /// </summary>
    [Type(6, "array", typeof(ArraySchema<ChatMessage>))]
    public ArraySchema<ChatMessage> chat = new ArraySchema<ChatMessage>();

    /// <summary>
    /// The trailing "string" names the primitive element type, because string has no schema class
    /// of its own.
    /// </summary>
    [Type(7, "array", typeof(ArraySchema<string>), "string")]
    public ArraySchema<string> turnQueue = new ArraySchema<string>();

    /// <summary>
    /// Colyseus MapSchema uses string keys.
    /// </summary>
    [Type(8, "map", typeof(MapSchema<Player>))]
    public MapSchema<Player> players = new MapSchema<Player>();
}

/// <summary>
/// ChatMessage is shared by BattleState.chat and LobbyState.chat.
/// </summary>
public class ChatMessage : Schema {
    [Type(0, "string")]
    public string id;

    [Type(1, "string")]
    public string playerId;

    [Type(2, "string")]
    public string time;

    [Type(3, "string")]
    public string message;

    [Type(4, "ref", typeof(ChatMessagePlayerMeta))]
    public ChatMessagePlayerMeta meta = new ChatMessagePlayerMeta();
}

public class ChatMessagePlayerMeta : Schema {
    [Type(0, "string")]
    public string name;
}

/// <summary>
/// Creature is the battle form of a creature; it carries hp, ability, turnCost and effects, which
/// LobbyCreature lacks.
/// </summary>
public class Creature : Schema {
    [Type(0, "string")]
    public string id;

    [Type(1, "string")]
    public string name;

    [Type(2, "string")]
    public string visual;

    [Type(3, "string")]
    public string type;

    [Type(4, "string")]
    public string ability;

    [Type(5, "uint8")]
    public byte evolution;

    [Type(6, "uint8")]
    public byte level;

    [Type(7, "uint32")]
    public uint experience;

    [Type(8, "uint32")]
    public uint hp;

    /// <summary>
    /// The "number" wire type lets the encoder choose the numeric width; here it is read into a
    /// float.
    /// </summary>
    [Type(9, "number")]
    public float turnCost;

    [Type(10, "ref", typeof(CreatureStats))]
    public CreatureStats stats = new CreatureStats();

    [Type(11, "array", typeof(ArraySchema<CreatureAttribute>))]
    public ArraySchema<CreatureAttribute> attributes = new ArraySchema<CreatureAttribute>();

    [Type(12, "array", typeof(ArraySchema<Effect>))]
    public ArraySchema<Effect> effects = new ArraySchema<Effect>();
}

public class CreatureAttribute : Schema {
    [Type(0, "string")]
    public string stat;

    [Type(1, "uint16")]
    public ushort rarity;
}

public class CreatureStats : Schema {
    [Type(0, "uint16")]
    public ushort speed;

    [Type(1, "uint16")]
    public ushort karma;
}

public class Effect : Schema {
    [Type(0, "string")]
    public string uniqueId;

    [Type(1, "string")]
    public string effectId;

    [Type(2, "uint8")]
    public byte turns;

    /// <summary>
    /// float32 maps directly onto the C# float value.
    /// </summary>
    [Type(3, "float32")]
    public float value;

    [Type(4, "string")]
    public string targetStat;
}

/// <summary>
/// Unlike Creature, evolution and level are uint16 here, so they decode into ushort with a 0–65535
/// range.
/// </summary>
public class LobbyCreature : Schema {
    [Type(0, "string")]
    public string id;

    [Type(1, "string")]
    public string name;

    [Type(2, "string")]
    public string visual;

    [Type(3, "string")]
    public string type;

    [Type(4, "uint16")]
    public ushort evolution;

    [Type(5, "uint16")]
    public ushort level;

    [Type(6, "uint32")]
    public uint experience;

    [Type(7, "ref", typeof(CreatureStats))]
    public CreatureStats stats = new CreatureStats();

    [Type(8, "array", typeof(ArraySchema<CreatureAttribute>))]
    public ArraySchema<CreatureAttribute> attributes = new ArraySchema<CreatureAttribute>();
}

/// <summary>
/// x, y and z are stored as three separate float32 fields rather than one vector.
/// </summary>
public class LobbyPlayer : Schema {
    [Type(0, "string")]
    public string id;

    [Type(1, "string")]
    public string username;

    [Type(2, "string")]
    public string lobbyCreatureId;

    [Type(3, "string")]
    public string lobbyAvatar;

    [Type(4, "boolean")]
    public bool isInCart;

    [Type(5, "float32")]
    public float x;

    [Type(6, "float32")]
    public float y;

    [Type(7, "float32")]
    public float z;

    [Type(8, "boolean")]
    public bool haveMask;

    [Type(9, "array", typeof(ArraySchema<LobbyCreature>))]
    public ArraySchema<LobbyCreature> creatures = new ArraySchema<LobbyCreature>();

    /// <summary>
    /// team holds plain strings, again with the element type given as the trailing argument.
    /// </summary>
    [Type(10, "array", typeof(ArraySchema<string>), "string")]
    public ArraySchema<string> team = new ArraySchema<string>();
}

/// <summary>
/// cartPosition and cartSpeed are room-wide values, not per player.
/// </summary>
public class LobbyState : Schema {
    [Type(0, "map", typeof(MapSchema<LobbyPlayer>))]
    public MapSchema<LobbyPlayer> players = new MapSchema<LobbyPlayer>();

    [Type(1, "array", typeof(ArraySchema<ChatMessage>))]
    public ArraySchema<ChatMessage> chat = new ArraySchema<ChatMessage>();

    [Type(2, "float32")]
    public float cartPosition;

    [Type(3, "float32")]
    public float cartSpeed;
}

/// <summary>
/// Indices 10 and 11 are declared before 8 and 9; only the numbers decide the wire layout.
/// </summary>
public class Player : Schema {
    [Type(0, "string")]
    public string id;

    [Type(1, "string")]
    public string name;

    [Type(2, "string")]
    public string teamId;

    [Type(3, "boolean")]
    public bool connected;

    [Type(4, "boolean")]
    public bool autoBattle;

    [Type(5, "boolean")]
    public bool isReady;

    /// <summary>
    /// As a uint8, timeBank is limited to 0–255.
    /// </summary>
    [Type(6, "uint8")]
    public byte timeBank;

    [Type(7, "boolean")]
    public bool haveMask;

    /// <summary>
    /// stakeAmount is a signed int32.
    /// </summary>
    [Type(10, "int32")]
    public int stakeAmount;

    [Type(11, "boolean")]
    public bool stakeReady;

    [Type(8, "array", typeof(ArraySchema<Creature>))]
    public ArraySchema<Creature> creatures = new ArraySchema<Creature>();

    [Type(9, "array", typeof(ArraySchema<RewardItem>))]
    public ArraySchema<RewardItem> rewards = new ArraySchema<RewardItem>();
}

/// <summary>
/// itemId is a uint8 number, separate from the string id.
/// </summary>
public class RewardItem : Schema {
    [Type(0, "uint8")]
    public byte itemId;

    [Type(1, "string")]
    public string id;

    [Type(2, "uint16")]
    public ushort amount;
}

/// <summary>
/// Both rules use int32 and are reached through BattleState.rules.
/// </summary>
public class Rules : Schema {
    [Type(0, "int32")]
    public int turnTime;

    [Type(1, "int32")]
    public int pvpMinStake;
}
