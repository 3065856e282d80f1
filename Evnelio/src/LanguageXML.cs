/*
 * Holds the active language's string table and the numeric ID it was loaded with, together with an
 * enum naming the entries. LoadStrings replaces both at once. The enum members take the values 0,
 * 1, 2 and so on in declaration order, which lets them serve as indexes into Strings.
 */
namespace Evnelio
{
    public static class LanguageXML
    {
        #region EnumStrings

        /// <summary>
        /// Shared by the whole game and null until LoadStrings is first called. The field stores
        /// the caller's array reference rather than a copy.
        /// </summary>
        public static string[] Strings;
        public static int LanguageID;

        /// <summary>
        /// The array and the ID are assigned together with no validation. Nothing here ties the
        /// array's length to the number of enum members.
        /// </summary>
        public static void LoadStrings(string[] _strings, int _ID)
        {
            Strings = _strings;
            LanguageID = _ID;
        }

        /// <summary>
        /// Values are implicit and consecutive from 0, so inserting, removing or reordering a
        /// member shifts every later value. Any string array indexed by these values must then be
        /// reordered to match. The trailing markers are checkpoints: LANGUAGE is 0, and counting
        /// the fifteen members after it gives M_CREDITS the value 15.
        /// </summary>
        public enum StringNames
        {
            LANGUAGE,                //  0
            GAME_NAME,

            PRESS_START,

            ON,
            OFF,
            BACK,

            MB_ACCEPT,
            MB_CANCEL,
            MB_STORAGE_DEVICE_REMOVED,

            M_PLAY,
            M_ARMORY,
            M_BUY,
            M_BUY_NO_LIVE,
            M_OPTIONS,
            M_HELP,
            M_CREDITS,               //  15
            M_QUIT,
            M_QUIT_CONFIRM,

            A_ARMORY,
            A_ARENA,

            O_OPTIONS,
            O_MUSIC,
            O_SOUND,
            O_LANGUAGE,
            O_SONGINFO,
            O_AVATAR,
            O_CONTROLS,

            C_CONTROLS,
            C_LEFT,
            C_RIGHT,
            C_MENU_UP,
            C_MENU_DOWN,
            C_QUICK,
            C_HEAVY,
            C_DASH,
            C_JUMP,
            C_BLOCK,
            C_PAUSE,
            C_MAP,
            C_MENU_ACCEPT,
            C_MENU_CANCEL,
            C_DEFAULTS,
            C_ASSIGN_CONFIRM,
            C_UNASSIGNABLE,


            H_HELP,
            H_MOVE,
            H_PAUSE,
            H_MAP,
            H_DASH,
            H_QUICK,
            H_HEAVY,
            H_JUMP,
            H_BLOCK,
            H_TXT_TOP_1,
            H_TXT_BOT_1,
            H_TXT_TOP_2,
            H_TXT_BOT_2,
            H_TXT_TOP_3,
            H_TXT_BOT_3,
            H_TXT_TOP_4,
            H_TXT_BOT_4,

            S_SAVE_MENU,
            S_SAVE,
            S_LAST,
            S_TIME,
            S_EMPTY,
            S_DELETE,
            S_DELETE_CONFIRM,
            S_TRIAL_CANT_LOAD,
            S_QUIT,

            D_NORMAL,
            D_HARD,

            V_VILLAGE,
            V_CHEMIST,
            V_BLACKSMITH,
            V_MAGE,
            V_NECROPOLIS,
            V_CASTLE,
            V_MINE,
            V_QUIT,
            V_NEED_ACTIVE,

            Q_LEVEL,
            Q_NEXT,
            Q_LINE_COMPLETE,
            Q_CONFIRM,

            P_PAUSE,
            P_POWER,
            P_MAP,
            P_OPTIONS,
            P_VILLAGE,
            P_VILLAGE_CONFIRM,
            P_QUIT,
            P_QUIT_CONFIRM,
            P_QUIT_CONFIRM_VILLAGE,

            PL_POWERLOG,
            PL_PROGRESS,
            PL_CURRENT,
            PL_ACTIVE,

            MAP_CURSOR,
            MAP_HOTZONE,

            HUD_GOLD,

            /// <summary>
            /// Each power has three consecutive entries: name, description and stats. POW_REFINE is
            /// 101, POW_REFINE_DESC is 102 and POW_REFINE_STATS is 103. The next power,
            /// POW_STRENGTHEN, starts at 104, and the pattern continues up to POW_SHADOW_STATS at
            /// 127.
            /// </summary>
            POW_REFINE,
            POW_REFINE_DESC,
            POW_REFINE_STATS,

            POW_STRENGTHEN,
            POW_STRENGTHEN_DESC,
            POW_STRENGTHEN_STATS,

            POW_SHARPEN,
            POW_SHARPEN_DESC,
            POW_SHARPEN_STATS,

            POW_POISON,
            POW_POISON_DESC,
            POW_POISON_STATS,

            POW_DEMON,
            POW_DEMON_DESC,
            POW_DEMON_STATS,

            POW_SUNDUST,
            POW_SUNDUST_DESC,
            POW_SUNDUST_STATS,

            POW_FIRE,
            POW_FIRE_DESC,
            POW_FIRE_STATS,

            POW_TIME,
            POW_TIME_DESC,
            POW_TIME_STATS,

            POW_SHADOW,
            POW_SHADOW_DESC,
            POW_SHADOW_STATS,

            C_CREDITS,
            C_CREDITS_TEXT,

            T_COMMANDER,
            T_CHOOSE_LEVEL,
            T_KILL_MOBS,
            T_CONGRATS,
            T_GOTO_BS,
            T_GET_REWARD,
            T_CONCLUDE,
            T_CHOOSE_NOT_REFINE,
            T_QUEST_SEL,
            T_LOG_HELP,
            T_MAP_HELP,
            T_COMBO_NUKE,
            T_COMBO_SOLAR,
            T_COMBO_SOUL,
            T_COMBO_GHOST,

            END_ARENA,
            END_NAME_SWORD,
            END_SWORD_TOKING,
            END_AT_LEAST_3,
            END_GOLD_MANT,

            /// <summary>
            /// QBS, QCH and QMA each hold eight entries numbered 0 to 7. QBS_0 is 150, QCH_0 is 158
            /// and QMA_0 is 166.
            /// </summary>
            QBS_0,
            QBS_1,
            QBS_2,
            QBS_3,
            QBS_4,
            QBS_5,
            QBS_6,
            QBS_7,

            QCH_0,
            QCH_1,
            QCH_2,
            QCH_3,
            QCH_4,
            QCH_5,
            QCH_6,
            QCH_7,

            QMA_0,
            QMA_1,
            QMA_2,
            QMA_3,
            QMA_4,
            QMA_5,
            QMA_6,
            QMA_7,

            LQ_START,
            /// <summary>
            /// As the last member, END equals the count of the members before it, which is 175.
            /// That makes it usable as the expected string count or as a loop bound.
            /// </summary>
            END
        }

        #endregion
    }
}
