// Stand-in for the ad manager, which is not rebuilt: no rewarded ad is ever loaded, so it answers
// not ready; only a test's own call sets rewardReady.
public class LanteroAdsMgr : MySingleton<LanteroAdsMgr>
{
    public bool rewardReady = false;

    public bool isRewardReady()
    {
        return rewardReady;
    }
}
