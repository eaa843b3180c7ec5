using System;
using System.Collections.Generic;

using JalbeVio;


namespace JalbeVio.XKInput
{
	// -------------------------------------------------------------------------------
	//
	// Class Implementation
	//
	// -------------------------------------------------------------------------------
	
	#region Class SortedInputListener
	public class SortedInputListener :
		InputListener
	{
		// -------------------------------------------------------------------------------
		// Delegates

		public delegate float							PriorityIndexCompute();


		// -------------------------------------------------------------------------------
		// Members

		/** How to update the PriorityIndex */
		private				PriorityIndexCompute		m_IndexComputor;				// Precomputing Method for the Priority Index

		/** Inputs listen the position of this transform to creat a ZSorted lits of inputs */
		private				UnityEngine.Transform		m_LinkedTransform;				// For a sorted input listerner, links to a transform

		/** Coefficient for vector dot function */
		private				UnityEngine.Vector3			m_PositionCoefficient;			// Used with the transform to create a ZSorted List

		/// <summary>
		/// Priority is Dot(coefficient, transform position). For example, coefficient (0,0,1) with
		/// position (3,2,5) gives 5, ordering listeners by z.
		/// </summary>
		public UnityEngine.Vector3							PositionCoefficient				{ get { return m_PositionCoefficient; }
																							 	  set { m_PositionCoefficient = value; } }


		// -------------------------------------------------------------------------------
		// Private methods

				/** Update using the provided method */
				private void UpdatePriorityIndex()
				{ if( m_IndexComputor != null ) { m_PriorityIndex = m_IndexComputor(); } }


				/** Update z layer based on transform position */
				private float UpdateIndexFromTransform()
				{	if( m_LinkedTransform != null && m_PositionCoefficient != UnityEngine.Vector3.zero )
					{	return UnityEngine.Vector3.Dot( m_PositionCoefficient, m_LinkedTransform.transform.position ); }
					else
					{ Logger.Log( "Error", "Z transform Updating for InputListerner" ); return 0; }
				}



		// -------------------------------------------------------------------------------
		// Mehtods Implementation
		
		/** Constructor sorted with a transform */
		public SortedInputListener( UnityEngine.Transform transformRoot, UnityEngine.Vector3 positionCoefficients )
		{ m_LinkedTransform		= transformRoot;
		  // A zero coefficient counts as unset: UpdateIndexFromTransform then logs an error and
		  // returns 0, as it also does without a transform.
		  m_PositionCoefficient	= positionCoefficients;
		  // The computor takes effect through UpdatePriorityIndex, run once here.
		  m_IndexComputor		= UpdateIndexFromTransform;
		  UpdatePriorityIndex(); }

		/** Constructor sorted with a provided prioritycomputor method */
		public SortedInputListener( PriorityIndexCompute indexComputor )
		{ m_IndexComputor = indexComputor;
		  UpdatePriorityIndex(); }
		
	}
	#endregion
}
