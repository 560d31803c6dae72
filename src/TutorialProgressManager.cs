/// <summary>
/// Marks the tutorial finished for the player (the tutorial-end key and every checkpoint).
/// </summary>
public static class TutorialProgressManager
{
	public static void tutorialCompleted()
	{
		if (BlitzHelper.currentUser != null)
			IntroTutorialManager.EndTutorial();
	}
}
