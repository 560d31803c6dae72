/// <summary>
/// The follow-up attack of a friendship combo or a reused skill; the combo prefabs carry it with
/// the combo's action controller.
/// </summary>
public class AdditionalAttackOverride : ACOverride
{
	public override void setAC(ActionController ac)
	{
		base.setAC(ac);
		overrideActionController.playCutScene = ac.playCutScene && overrideActionController.playCutScene;
	}
}
