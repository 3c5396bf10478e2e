namespace ObvaVex.Managers;

public class InstanceFileManager : IInstanceFileManager
{
}
