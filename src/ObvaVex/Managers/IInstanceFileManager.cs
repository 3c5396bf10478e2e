namespace ObvaVex.Managers;

public interface IInstanceFileManager
{
}
