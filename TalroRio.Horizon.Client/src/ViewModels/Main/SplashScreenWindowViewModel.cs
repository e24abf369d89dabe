using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using TalroRio.Horizon.Domain.Interfaces;

namespace TalroRio.Horizon.Client.ViewModels.Main;

public class SplashScreenWindowViewModel
{
    private readonly IMagicLinkService _magicLinkService;
    private readonly ILoggingService _logger;
    private readonly string[] _args;
    
    public SplashScreenWindowViewModel(IMagicLinkService magicLinkService, ILoggingService logger, [FromKeyedServices("args")] string[] args)
    {
        _magicLinkService = magicLinkService;
        _logger = logger;
        _args = args;
        
        // The task is discarded, so an exception thrown after the first await is not observed
        // here.
        _ = HandleMagicLinkAsync();
    }
    
    private async Task HandleMagicLinkAsync()
    {
        _logger.LogDebug("SPLASH", $"HandleMagicLinkAsync called with {_args.Length} args");
        
        if (_args.Length > 0)
        {
            _logger.LogDebug("SPLASH", $"First arg length: {_args[0]?.Length ?? 0}");
            
            // Only the first argument is examined; later arguments are ignored even if one of them
            // is a link.
            if (_args[0].StartsWith("primal://"))
            {
                _logger.LogInfo("SPLASH", "Processing magic link from splash screen");
                var success = await _magicLinkService.ProcessMagicLinkAsync(_args[0]);
                _logger.LogInfo("SPLASH", $"Magic link processing result: {success}");
            }
            else
            {
                _logger.LogDebug("SPLASH", "First arg is not a magic link");
            }
        }
        else
        {
            _logger.LogDebug("SPLASH", "No arguments to process");
        }
    }
}
