/*
 * Out-of-field trigger zone that takes its EOut side from its GameObject name. When a qualifying
 * collider enters while WaitForInField is clear, it plays a random out whistle and reports to its
 * field. Field sets Field and DataTable and calls Initialize in RegisterOutField.
 */
using UnityEngine;
using JalbeVio;
using JalbeVio.Sound;

namespace Metegol.Field
{
  public class OutFieldME : IxteFen
  {
    private MelvoNia.Constants.Game.EOut m_Side = MelvoNia.Constants.Game.EOut.Count;
    private DataTable m_DataTable;
    private IField m_Field;

    private SoundManager m_SoundManager;

    protected void OnTriggerEnter(Collider collider)
    {
      if (!collider.isTrigger)
      {
        if (collider.gameObject.layer == 17 || collider.gameObject.layer == 18 || collider.gameObject.layer == 19)
        {
          if (m_DataTable.IsValid("OutFieldME.DataTable"))
          {
            if (!m_DataTable.WaitForInField)
            {
              int rSoundCount = SoundConfig.GetMatchSoundCount(SoundConfig.EMatchSound.OutWhistle);
              // Random.Range with int arguments excludes the upper bound, so a count of 3 picks
              // whistle _1, _2 or _3.
              int rSound = Random.Range(0, rSoundCount) + 1;
              m_SoundManager.Play(SoundConfig.EMatchSound.OutWhistle + "_" + rSound, SoundConfig.EAudioGroup.SFX, JalbeVio.Pause.PauseManager.ELayer.GUI, 0, 0, 1.0f, 64, false, false, true);
              m_Field.OutFieldTriggered(this);
            }
          }
        }
      }
    }

    /// <summary>
    /// Tries EOut values 0 to 11 in order as case-insensitive substrings of the name, and the first
    /// match wins. If none matches, Side stays Count and an error is logged.
    /// </summary>
    public void Initialize()
    {
      int side = 0;
      bool sideFound = false;
      string name = string.Empty;
      while (side < 12 && !sideFound)
      {
        name = ((MelvoNia.Constants.Game.EOut)side).ToString();
        if (base.name.ToUpperInvariant().Contains(name.ToUpperInvariant()))
        {
          sideFound = true;
          m_Side = (MelvoNia.Constants.Game.EOut)side;
        }
        else
        {
          side++;
        }
      }

      if (side >= 12)
        Logger.Log("Error", "OutField not correctly initialized");

      Singleton<SoundManager>.GetInstance(ref m_SoundManager);
    }

    public Vector3 Position { get { return transform.position; } }
    public IField Field { get { return m_Field; } set { m_Field = value; } }
    public DataTable DataTable { set { m_DataTable = value; } }
    public MelvoNia.Constants.Game.EOut Side { get { return m_Side; } }
  }
}
