/*
 * Makes a group of ButtonBehaviours behave as radio buttons. Start hooks each button's click to
 * ButtonSelected and switches off the button's own toggling. ButtonSelected then sets selected on
 * every button so only the chosen index stays selected.
 */
using System;
using UnityEngine;

namespace Core.UI
{
	public class ButtonRadioBehaviour : MonoBehaviour
	{

		public bool m_CanDeSelect;
		public ButtonBehaviour[] m_RadioGroup = new ButtonBehaviour[0];
		public int m_SelectedByDefault = -1;

		private int m_SelectedIndex = -1;

		[Obsolete("Use GetSelectedIndex and this.m_RadioGroup[index].FakePress() instead.")]
		public int selectedIndex
		{
			get { return m_SelectedIndex; }
			set
			{
				// -1 clears the selection; otherwise only the upper bound is checked.
				if (value == -1)
				{
					DeSelect();
				}
				else if (value < m_RadioGroup.Length)
				{
					m_RadioGroup[value].FakePress();
				}
			}
		}

		public int GetSelectedIndex()
		{
			return m_SelectedIndex;
		}

		public void DeSelect()
		{
			ButtonSelected(-1);
		}
		
		void Start() 
		{
			for (int i = 0; i < m_RadioGroup.Length; i++)
			{
				int index = i;
				m_RadioGroup[i].AddListener_onClick(() => 
				{ ButtonSelected(index); } 
				);

				m_RadioGroup[i].m_ToggleOnClick = false;
			}

			if (m_SelectedByDefault >= 0 && m_SelectedByDefault < m_RadioGroup.Length)
			{
				m_RadioGroup[m_SelectedByDefault].selected = true;
				// The index starts at -1 here, so ButtonSelected records the default and clears
				// the rest, even with m_CanDeSelect on.
				ButtonSelected(m_SelectedByDefault);	
			}
		}

		private void ButtonSelected(int index)
		{
			// Clicking the already selected button clears the selection only when m_CanDeSelect is
			// on. DeSelect passes -1, which leaves the index at -1 either way.
			if (index == m_SelectedIndex && m_CanDeSelect)
			{
				m_SelectedIndex = -1;
			}
			else
			{
				m_SelectedIndex = index;
			}

			for (int i = 0; i < m_RadioGroup.Length; i++)
			{
				m_RadioGroup[i].selected = i == m_SelectedIndex;
			}
		}
	}
}
