/// <summary>
/// Task and task-item states; NotFinish and Normal are the zero defaults.
/// </summary>
public enum TaskItemStat
{
    NotFinish,
    Finished,
    NotGet
}

public enum TaskStat
{
    Normal,
    Failed,
    Finished,
    NotGet
}
