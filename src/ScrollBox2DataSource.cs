/// <summary>
/// Data of one ScrollBox2 entry; ListItemType names the list item class that shows it.
/// </summary>
public interface ScrollBox2DataSource
{
    System.Type ListItemType();
}
