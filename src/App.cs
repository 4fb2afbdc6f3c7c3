/*
 * Declares the partial application class with an empty constructor.
 */
namespace ChatBox;

public partial class App
{
    public App()
    {
    }
}
