using Ellemex.Recode.CommonContracts.Encoding;

namespace Ellemex.Recode.ViewModels
{
	public class Target

	{
        /// <summary>
        /// returns the enumerated type id of the target
        /// </summary>
        public TargetType ID { get; private set; }

        /// <summary>
        /// returns the string id of the target
        /// </summary>
        public string Name
        {
            get
            {
                switch (ID)
                {
                    case TargetType.LocalDrive:
                        return Resources.StringLoader.Load("idsJobTargetHDD");
                    case TargetType.ISO:
                        return Resources.StringLoader.Load("idsJobTargetISO");
                    case TargetType.DISC:
                        return Resources.StringLoader.Load("idsJobTargetDisc");
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// creates a target of the given enumerated type
        /// </summary>
        /// <param name="id"></param>
        public Target(TargetType id)
        {
            ID = id;
        }

		}																		
           
     }
