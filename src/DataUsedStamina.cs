/// <summary>
/// Records an amount of one stamina type used, together with an elapsed time.
/// </summary>
public class DataUsedStamina {
	public int amountUsed;
	public int staminaType;
	public long elapsedTime;

	public DataUsedStamina(int staminaType, int amountUsed, long elapsedTime) {
		this.amountUsed = amountUsed;
		this.staminaType = staminaType;
		this.elapsedTime = elapsedTime;
	}

}
