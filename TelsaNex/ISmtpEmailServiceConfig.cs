/*
 * Contract for holding a ConfigModel and loading or saving it.
 */
namespace TelsaNex
{
    public interface ISmtpEmailServiceConfig
    {
        ConfigModel ConfigModel { get; }

        void Load();

        void Save();
    }
}
