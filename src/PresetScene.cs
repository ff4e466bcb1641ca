/*
 * A scene component reached through a lazily found singleton, plus fixed cord and inset constants
 * equal to the unscaled design values behind Consts.Waypoint.
 */
using UnityEngine;

public class PresetScene : CachedBehaviour
{
    private const int PlateauConnectionWaveCount = 9;

    public const int MaxPlateauCordConnectionRadius = 900;
    public const int CordLength = 350;
    public const int MaxOutputCords = 3;
    public const int StandInsetToCenterPixels = 8;
    public const int ConnectorInsetToStandPixels = 24;
    public const int CordInsetToConnectorPixels = 30;

    private static PresetScene _instance;
    private static readonly object _syncObj = new object();

    public static PresetScene Instance
    {
        get
        {
            // Double-checked lock: the outer test skips locking once the instance is cached, and
            // the inner test stops two threads from both running the scene search.
            if (_instance == null)
            {
                lock (_syncObj)
                {
                    if (_instance == null)
                    {
                        // Exactly one PresetScene must exist when Instance is first read. Zero or
                        // several throw CommonException, and the instance found is kept even if
                        // more appear later.
                        var instances = (PresetScene[])FindObjectsOfType(typeof(PresetScene));

                        if (instances.Length > 1)
                        {
                            throw new CommonException(
                                "Multiple instances of {0} are not supported.",
                                typeof(PresetScene).Name
                            );
                        }

                        if (instances.Length == 0)
                        {
                            throw new CommonException(
                                "Zero instances of {0} are not supported.",
                                typeof(PresetScene).Name
                            );
                        }

                        _instance = instances[0];
                    }
                }
            }

            return _instance;
        }
    }
}
