/*
 * Plain data classes describe game content: placed items and their parts, enemies with their
 * attacks, dashes, shots and moves, props with animated, door and lever variants, quests with
 * objectives and hot zones, and language strings. There are no methods, only public fields that
 * the XNA content serializer fills from XML. Records point to each other by integer IDs or hold
 * nested arrays, such as AIInfo holding Attack, Dash and Shot arrays, LeverDoor holding Levers and
 * Doors, and XMLQuest holding objectives and hot zones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace XMLGameLibrary
{
    /// <summary>
    /// Places an item, by its ItemID, in a chunk with a full transform matrix; XMLItemBase has a
    /// field with the same name.
    /// </summary>
    public class XMLItem
    {
        public int ItemID;
        public Vector2 Chunk;
        public Matrix Transform;
    }

    /// <summary>
    /// One enemy definition, whose behaviour lists are given as the separate arrays below.
    /// </summary>
    public class AIInfo
    {
        public int CopyOf;
        public int MobID;
        public string Type;

        public string Model;
        public string Texture;

        public int Bounty;

        public Vector2 SpawnPosition;
        public Vector2[] Collider;
        public Vector2[] Waypoints;

        public int Health;
        public float MoveSpeed;

        public Attack[] Attacks;
        public Dash[] Dashes;
        public Shot[] Shots;
        public MoveBy[] MoveBy;
        /// <summary>
        /// Inside this namespace, Action resolves to XMLGameLibrary.Action rather than
        /// System.Action.
        /// </summary>
        public Action[] Actions;
    }

    /// <summary>
    /// Adds a QuestID to everything AIInfo holds, stored as a Vector2 rather than an int.
    /// </summary>
    public class AIInfoQuest : AIInfo
    {
        public Vector2 QuestID;
    }

    public class Action
    {
        /// <summary>
        /// These are Vector2 values, not Attack objects.
        /// </summary>
        public Vector2[] Attacks;
    }

    public class Attack
    {
        /// <summary>
        /// Each timing field starts at the same value as its Def counterpart below, so a new Attack
        /// has ChargeTime equal to DefChargeTime.
        /// </summary>
        public float ChargeTime = 0.6f;
        public float HitTime = 0.2f;
        public float CDTime = 1.2f;

        public int Damage = 1;

        public Vector2 PolygonOffset = new Vector2(2.75f, 1.5f);
        public Vector2[] PolygonPoints;

        public float DefChargeTime = 0.6f;
        public float DefHitTime = 0.2f;
        public float DefCDTime = 1.2f;

        public string Animation;
        public Vector3 FXPosition = Vector3.Zero;
        /// <summary>
        /// MathHelper.Pi * 0.05 is about 0.157 radians, or 9 degrees; Dash and Shot use the same
        /// default.
        /// </summary>
        public float FXAngle = MathHelper.Pi * 0.05f;

        /// <summary>
        /// Optional lets the XML leave out a Movement element, and the field then keeps
        /// Vector2.Zero; no other field in this document carries this marker.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public Vector2 Movement = Vector2.Zero;
    }

    public class Dash
    {
        public int Damage = 1;
        public float DashSpeed = 35f;
        public int DashCount = 1;
        public float DashMaxDistance = 6;
        public float WantedHeroDistance = 4;

        public float DefChargeTime = 0.6f;
        public float DefHitTime = 0.2f;
        public float DefCDTime = 1.2f;

        public Vector3 FXPosition = Vector3.Zero;
        public float FXAngle = MathHelper.Pi * 0.05f;
    }

    /// <summary>
    /// Groups Levers and Doors under one ID, and keeps a yes-or-no AllLeversNeeded flag next to
    /// each Door's own LeversNeeded count.
    /// </summary>
    public class LeverDoor
    {
        public int ID;

        public Lever[] Levers;
        public Door[] Doors;

        public bool AllLeversNeeded;
    }

    public class Strings
    {
        public string[] LanguageStrings;
    }

    public class Shot
    {
        public string Animation;

        public float ChargeTime = 0.6f;
        public float HitTime = 0.2f;
        public float CDTime = 1.2f;

        public int Damage = 1;
        public float ProjectileSpeed = 20f;
        /// <summary>
        /// With the default count of 1, only a single projectile is spawned per shot.
        /// </summary>
        public int ProjectileCount = 1;

        //The angle which is added between several projectiles.
        public float AddAngle;
        public Vector2 AddOffset;

        public float MaxRange;
        public float ProjectileHeight;
        public Vector2 ProjectileStartOffset;

        public float DefChargeTime = 0.6f;
        public float DefHitTime = 0.2f;
        public float DefCDTime = 1.2f;

        public Vector3 FXPosition = Vector3.Zero;
        public float FXAngle = MathHelper.Pi * 0.05f;
    }

    public class Prop
    {
        public int ID;

        public Vector2 Chunk;

        public string Model;
        public string Texture;

        public Matrix Transform;
    }

    /// <summary>
    /// PropAnim, Door and Lever all inherit ID, Chunk, Model, Texture and Transform from Prop.
    /// </summary>
    public class PropAnim : Prop
    {
        public Vector3 Rotation;
        public Vector2 UVScroll;
        public Vector2 Scales;
        public float ScaleSpeed;
    }

    public class Door : Prop
    {
        public Vector3 MovementVector;
        public float MovementSpeed;
        public int Time;
        public bool Rotate;
        public int LeversNeeded;
    }

    public class XMLHotZone
    {
        public Vector2 Position;
        public Vector2 Dimensions;
    }

    public class XMLItemPart
    {
        public string Model;

        public Vector3 PosOffset;

        public Vector3 RotOffset;

        public bool EnabledBeforeQuest;
        public bool EnabledDuringQuest;

        public bool EnabledAfterQuest;

        public bool Rotate;

        /// <summary>
        /// Each quest phase pairs a move vector with a speed; the completion phase has a move and a
        /// speed but no Enabled flag.
        /// </summary>
        public Vector3 BeforeQuestMove;

        public float BeforeQuestSpeed;

        public Vector3 DuringQuestMove;

        public float DuringQuestSpeed;

        public Vector3 CompletionQuestMove;

        public float CompletionQuestSpeed;

        public Vector3 AfterQuestMove;

        public float AfterQuestSpeed;
    }

    public class XMLObjective
    {
        public string Text;

        public int[] TargetIDs;

        /// <summary>
        /// TargetNumber is a single count, while TargetIDs can list several targets.
        /// </summary>
        public int TargetNumber;
    }

    public class Lever : Prop
    {
        public Vector3 MovementVector;
        public float MovementSpeed;
        public bool OnGround;
    }

    public class MoveBy
    {
        public Vector2 MoveVector;
    }

    public class XMLQuest
    {
        public int Type;
        public string Name;
        public string Text;
        /// <summary>
        /// A count kept next to the Objectives array.
        /// </summary>
        public int NecessaryObjectives;
        public XMLObjective[] Objectives;

        /// <summary>
        /// Three separate hot zone lists, each made of positions with dimensions.
        /// </summary>
        public XMLHotZone[] HotZoneNec;
        public XMLHotZone[] HotZoneCas;
        public XMLHotZone[] HotZoneMin;
    }

    public class XMLItemBase
    {
        public int ItemID;

        public XMLItemPart[] ItemParts;

        /// <summary>
        /// Item-wide enable flags, one per quest phase, which mirror the flags on each part.
        /// </summary>
        public bool EnabledBeforeQuest;
        public bool EnabledDuringQuest;
        public bool EnabledAfterQuest;

        public bool ProximityActivated;

        public string HitSound;

        public string CompleteSound;
    }
}
