/// <summary>
/// A view that ScrollBox2 fills: it finds the list item's public Setup taking the data's type and
/// calls it with the data.
/// </summary>
public interface ScrollBox2ListItem
{
}

public interface ScrollBox2ListItem<T> : ScrollBox2ListItem where T : ScrollBox2DataSource
{
    void Setup(T data);
}
