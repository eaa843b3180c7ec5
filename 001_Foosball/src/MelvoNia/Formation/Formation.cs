/*
 * Holds one team's player slots for a given game phase, gravity point and team. Each slot stores a
 * position relative to the field, with both axes in the 0..1 range, plus a post, a side band and a
 * start-with-ball flag. CreateFormation clamps a base position and fills the list with a layout
 * for the game mode through AddPlayerPosition, which hands out ids in insertion order. Until
 * TransformPosition runs, both field positions equal the relative one. The setters copy a slot out
 * of the list, change it and write it back, and SaveAsXML serializes the header and every slot as
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using UnityEngine;
using JalbeVio;

namespace MelvoNia.Formation
{
    public class Formation : TalreVia
    {
        /// <summary>
        /// A value type, so reading from the list gives a copy; every edit must be stored back into
        /// the list, as each setter below does.
        /// </summary>
        public struct SPlayer
        {
            public int              Id;
            public bool             IsBallHolderAtStart;
            public Constants.Game.EPost   Post;
            public Constants.Game.ESide   Side;
            public Vector2          RelativePosition;
            public Vector2          FieldPositionLeft;
            public Vector2          FieldPositionRight;

            /// <summary>
            /// Maps the stored 2D position to the ground plane: its x becomes world x, its y
            /// becomes world z, and height comes from overrideY. For example, FieldPositionLeft (3,
            /// 7) with overrideY 0 gives (3, 0, 7).
            /// </summary>
            public Vector3          GetFieldPosition(bool isLeftSide, float overrideY)
            {
                if (isLeftSide)
                {
                    return new Vector3(FieldPositionLeft.x, overrideY, FieldPositionLeft.y);
                }
                else
                {
                    return new Vector3(FieldPositionRight.x, overrideY, FieldPositionRight.y);
                }
            }
        }

        private Constants.Game.EGamePhase   m_GamePhase = Constants.Game.EGamePhase.Default;
        private Constants.Game.EGravityPoint       m_GravityPoint = Constants.Game.EGravityPoint.Count;
        private Constants.Game.ETeam        m_Team = Constants.Game.ETeam.Count;

        private List<SPlayer>   m_Players = new List<SPlayer>();

        public          Formation(Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint, Constants.Game.ETeam team)
        {
            m_GamePhase = gamePhase;
            m_GravityPoint = gravityPoint;
            m_Team = team;
        }

        public          Formation(Formation other)
        {
            m_GamePhase = other.GamePhase;
            m_GravityPoint = other.GravityPoint;
            m_Team = other.Team;
            // Copying through an array of structs gives this formation its own list and slot
            // values, so later edits on one formation do not reach the other.
            m_Players = new List<SPlayer>(other.Players.ToArray());
        }

        public Constants.Game.EGamePhase GamePhase { get { return m_GamePhase; } }
        public Constants.Game.EGravityPoint GravityPoint { get { return m_GravityPoint; } }
        public Constants.Game.ETeam Team { get { return m_Team; } }
        /// <summary>
        /// Returns the live list, so callers can add, remove or replace slots without going through
        /// the methods here.
        /// </summary>
        public List<SPlayer> Players { get { return m_Players; } }
    
        public int      AddPlayerPosition(Constants.Game.EPost post, Vector2 position)
        {
            return AddPlayerPosition(post, position, false);
        }
        /// <summary>
        /// The id equals the slot's index at insertion and matches the returned value. Side is
        /// derived from the relative y.
        /// </summary>
        public int      AddPlayerPosition(Constants.Game.EPost post, Vector2 position, bool isBallHolderAtStart)
        {
            SPlayer player = new SPlayer();
            player.Id = m_Players.Count;
            player.IsBallHolderAtStart = isBallHolderAtStart;
            player.Post = post;
            player.RelativePosition = position;
            player.FieldPositionLeft = position;
            player.FieldPositionRight = position;
            player.Side = GetSideFromPosition(player.RelativePosition);
            m_Players.Add(player);

            return m_Players.Count - 1;
        }
      
        public void     Log()
        {
            Logger.Log("Formation", "m_GamePhase: " + m_GamePhase);
            Logger.Log("Formation", "m_Side: " + m_GravityPoint);
            Logger.Log("Formation", "m_Team: " + m_Team);
            Logger.Log("Formation", "m_Players.Count: " + m_Players.Count);

            foreach (SPlayer playerPos in m_Players)
            {
                Logger.Log("Formation", "Player Post: " + playerPos.Post + " - Pos: " + playerPos.RelativePosition);
            }
        }

        /// <summary>
        /// Appends one Formation element under rootNode, with three enum attributes and one Player
        /// child per slot in list order. Ids and field positions are not written.
        /// </summary>
        public void SaveAsXML(XmlDocument xmlDoc, XmlNode rootNode)
        {
            XmlNode node = xmlDoc.CreateElement("Formation");
            rootNode.AppendChild(node);

            XmlAttribute attr;
        
            attr = xmlDoc.CreateAttribute("GamePhase");
            node.Attributes.Append(attr);
            attr.Value   = m_GamePhase.ToString();
        
            attr = xmlDoc.CreateAttribute("GravityPoint");
            node.Attributes.Append(attr);
            attr.Value   = m_GravityPoint.ToString();
        
            attr = xmlDoc.CreateAttribute("Team");
            node.Attributes.Append(attr);
            attr.Value   = m_Team.ToString();

            for (int playerIdx = 0; playerIdx < m_Players.Count; ++playerIdx)
            {
                SavePlayerAsXML(m_Players[playerIdx], xmlDoc, node);
            }
        }

        /// <summary>
        /// The left-side position maps the relative position directly (corner + size * rel), and
        /// the right side mirrors both axes (corner + size * (1 - rel)). With corner (-10,-5), size
        /// (20,10) and rel (0.3,0.25), left is (-4,-2.5) and right is (4,2.5).
        /// </summary>
        public void     TransformPosition(Vector2 fieldBottomLeftCorner, Vector2 fieldSize)
        {
            for (int idxPlayer = 0; idxPlayer < m_Players.Count; ++idxPlayer)
            {
                SPlayer player = m_Players[idxPlayer];
                player.FieldPositionLeft = fieldBottomLeftCorner;
                player.FieldPositionLeft.x += fieldSize.x * player.RelativePosition.x;
                player.FieldPositionLeft.y += fieldSize.y * player.RelativePosition.y;

                player.FieldPositionRight = fieldBottomLeftCorner;
                player.FieldPositionRight.x += fieldSize.x * (1.0f - player.RelativePosition.x);
                player.FieldPositionRight.y += fieldSize.y * (1.0f - player.RelativePosition.y);

                m_Players[idxPlayer] = player;
            }
        }

        /// <summary>
        /// Inverts the left-side mapping: (pos - corner) / size. With the field above, (-4,-2.5)
        /// gives back (0.3,0.25). Field positions are left as they were until the next
        /// TransformPosition, and a zero size on an axis yields infinity or NaN.
        /// </summary>
        public void SetPlayerPosition(int playerIdx, Vector2 playerPosition, Vector2 fieldBottomLeftCorner, Vector2 fieldSize)
        {
            SPlayer player = m_Players[playerIdx];
            player.RelativePosition = playerPosition - fieldBottomLeftCorner;
            player.RelativePosition.x /= fieldSize.x;
            player.RelativePosition.y /= fieldSize.y;

            player.Side = GetSideFromPosition(player.RelativePosition);
            m_Players[playerIdx] = player;
        }
        public void SetPlayerPost(int playerIdx, Constants.Game.EPost post)
        {
            SPlayer player = m_Players[playerIdx];
            player.Post = post;
            m_Players[playerIdx] = player;
        }
    
        /// <summary>
        /// Flags only the slot whose index matches. An index outside 0..Count-1 clears every flag.
        /// </summary>
        public void     SetBallHolderAtStart(int ballHolderAtStart)
        {
            for (int playerIdx = 0; playerIdx < m_Players.Count; ++playerIdx)
            {
                SPlayer player = m_Players[playerIdx];
                player.IsBallHolderAtStart = (ballHolderAtStart == playerIdx);
                m_Players[playerIdx] = player;
            }
        }

        /// <summary>
        /// Splits the field into bands by relative y: above 0.6 is Left, below 0.4 is Right, and
        /// 0.4 through 0.6 inclusive is Middle. For example, 0.75 gives Left and 0.25 gives Right.
        /// </summary>
        private Constants.Game.ESide GetSideFromPosition(Vector2 playerPosition)
        {
            float midHeight = 0.5f;
            float margin = 0.1f;

            if (playerPosition.y > midHeight + margin)
            {
                return Constants.Game.ESide.Left;
            }
            else if (playerPosition.y < midHeight - margin)
            {
                return Constants.Game.ESide.Right;
            }
            else
            {
                return Constants.Game.ESide.Middle;
            }
        }
        private void SavePlayerAsXML(SPlayer player, XmlDocument xmlDoc, XmlNode rootNode)
        {
            XmlAttribute attr;
            XmlNode node = xmlDoc.CreateElement("Player");
            rootNode.AppendChild(node);

            attr = xmlDoc.CreateAttribute("Post");
            node.Attributes.Append(attr);
            attr.Value   = player.Post.ToString();
        
            attr = xmlDoc.CreateAttribute("PosX");
            node.Attributes.Append(attr);
            // Invariant culture keeps the decimal separator a dot whatever the machine's locale
            // is.
            attr.Value   = player.RelativePosition.x.ToString(System.Globalization.CultureInfo.InvariantCulture);
        
            attr = xmlDoc.CreateAttribute("PosY");
            node.Attributes.Append(attr);
            attr.Value   = player.RelativePosition.y.ToString(System.Globalization.CultureInfo.InvariantCulture);

            attr = xmlDoc.CreateAttribute("IsBallHolderAtStart");
            node.Attributes.Append(attr);
            attr.Value  = player.IsBallHolderAtStart.ToString();
        }

        /// <summary>
        /// Always adds four slots. The first is a midfielder in a field corner for the two
        /// corner-attack phases, or otherwise a defender 0.1 behind base in x. Next come a
        /// midfielder 0.1 above base and a striker 0.1 ahead. With base (0.5,0.5) in Default these
        /// land at (0.4,0.5), (0.5,0.6) and (0.6,0.5), all Middle.
        /// </summary>
        private void PushDefaultPlayersForFoosball(Vector2 basePosition)
        {
            if (m_GamePhase == Constants.Game.EGamePhase.LeftCornerAttack)
            {
                AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(1.0f, 1.0f), false);
            }
            else if (m_GamePhase == Constants.Game.EGamePhase.RightCornerAttack)
            {
                AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(1.0f, 0.0f), false);
            }
            else
            {
                AddPlayerPosition(Constants.Game.EPost.Defender, new Vector2(basePosition.x - 0.1f, basePosition.y), false);
            }
            AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(basePosition.x,        basePosition.y + 0.1f), false);
            AddPlayerPosition(Constants.Game.EPost.Striker, new Vector2(basePosition.x + 0.1f, basePosition.y), false);

            // Only the Default phase places the last midfielder on the base itself as ball holder.
            // Other phases put it 0.1 below with no holder, so those formations start with no
            // flagged slot.
            if (m_GamePhase == Constants.Game.EGamePhase.Default)
            {
                AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(basePosition.x, basePosition.y), true);
            }
            else
            {
                AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(basePosition.x, basePosition.y - 0.1f), false);
            }
        }
        /// <summary>
        /// Fixed positions that ignore the base: (0.30,0.25) falls in the Right band and
        /// (0.25,0.75) in the Left band.
        /// </summary>
        private void PushDefaultPlayersForFutvolley()
        {
            AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(0.30f, 0.25f));
            AddPlayerPosition(Constants.Game.EPost.MidField, new Vector2(0.25f, 0.75f));
        }

        public override void Initialize()
        {
        }
        public override void Shutdown()
        {
        }

        public static Formation CreateFormation(Constants.Game.EGameMode gameMode, Constants.Game.EGamePhase gamePhase, Constants.Game.EGravityPoint gravityPoint, Constants.Game.ETeam team, Vector2 basePosition)
        {
            Formation formation = new Formation(gamePhase, gravityPoint, team);

            // Clamping to 0.1..0.9 keeps every 0.1 offset in the foosball layout inside 0..1. For
            // example, base (0.95,0.05) becomes (0.9,0.1), which puts the striker at x 1.0 and the
            // last midfielder at y 0.0.
            basePosition.x = Mathf.Clamp(basePosition.x, 0.1f, 0.9f);
            basePosition.y = Mathf.Clamp(basePosition.y, 0.1f, 0.9f);

            // Game modes other than these two leave the formation with no players.
            switch (gameMode)
            {
            case Constants.Game.EGameMode.Foosball:
                formation.PushDefaultPlayersForFoosball(basePosition);
                break;
            case Constants.Game.EGameMode.Futvolley:
                formation.PushDefaultPlayersForFutvolley();
                break;
            }
            
            return formation;
        }
    }
}
