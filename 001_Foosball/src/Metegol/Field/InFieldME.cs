/*
 * Clears the shared WaitForInField flag when a non-trigger collider on layer 17 or 18 enters,
 * which lets goal and out triggers fire again; Field only hands it the DataTable.
 */
using UnityEngine;
using JalbeVio;

namespace Metegol.Field
{
  public class InFieldME : IxteFen
  {
    private DataTable m_DataTable;

    protected override void Update()
    {
      base.Update();
    }

    protected void OnTriggerEnter(Collider collider)
    {
      if (!collider.isTrigger)
      {
        if (collider.gameObject.layer == 17 || collider.gameObject.layer == 18)
        {
          if (m_DataTable.IsValid("InFieldME.DataTable"))
            m_DataTable.WaitForInField = false;
        }
      }
    }

    public void Initialize()
    {
    }

    public DataTable DataTable { set { m_DataTable = value; } }
  }
}
