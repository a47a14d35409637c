/*
 * Empty view model type that holds no state and no commands.
 */
namespace TelraRo.ViewModels
{
    public class Pinn2ResetPasswordPageVm
    {
        public Pinn2ResetPasswordPageVm()
        {
        }
    }
}
