using UnityEngine;
using JalbeVio;
using static MelvoNia.Constants.Game;

/// <summary>
/// Put on a field's root by the game factories. It picks the quality preset of the field and
/// applies the current quality level to the field's objects, and again whenever the level changes.
/// Fields without a preset of their own keep their scene settings.
/// </summary>
public class QualityManager : MonoBehaviour
{
    #region Fields

    private FieldQuality m_FieldQuality = null;
    private int m_AppliedLevel = -1;

    #endregion

    public void ConfigureQualityManager(ETeam field, EGameMode gameMode)
    {
        switch(field)
        {
            case ETeam.RollingPlayers: m_FieldQuality = new RollingPlayersQuality(); break;
            case ETeam.Tanneds:        m_FieldQuality = new TannedsQuality();        break;
            case ETeam.Ultimate:       m_FieldQuality = new UltimateQuality();       break;
            case ETeam.Unibrownies:    m_FieldQuality = new UnibrowniesQuality();    break;
            default:                   m_FieldQuality = null;                        break;
        }

        if(m_FieldQuality != null)
        {
            m_FieldQuality.FieldRoot = gameObject;
            m_FieldQuality.GameMode = gameMode;
            ApplyQuality();
        }
    }

    private void Update()
    {
        // The options page sets the level through QualitySettings only.
        if(m_FieldQuality != null && m_AppliedLevel != QualitySettings.GetQualityLevel())
        {
            ApplyQuality();
        }
    }

    private void ApplyQuality()
    {
        m_AppliedLevel = QualitySettings.GetQualityLevel();
        m_FieldQuality.ApplyQuality(m_AppliedLevel);
    }
}
