/*
 * Empty model with no properties and no ToJson, unlike the other models here.
 */
namespace Morph.Server.WebConsole.ViewModels
{
    public class ServerLogViewModel
    {
        public ServerLogViewModel()
        {

        }
    }
}
