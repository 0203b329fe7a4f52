/*
 * Abstract base for user scripts that carries their run context in Api4i.
 */
namespace IHDMTDataSource
{
    public abstract class UserScript
    {
        private IScriptRunContext api4i;

        public IScriptRunContext Api4i
        {
            get
            {
                return this.api4i;
            }

            set
            {
                // Write-once: later values are ignored, but assigning null leaves it unset.
                if (this.api4i == null) this.api4i = value;
            }
        }
    }
}
