/*
 * Holds an app descriptor and a space descriptor as a plain mutable pair with no JSON attributes.
 * Both start null, and nothing checks that the app's SpaceId matches the space's Id.
 */
namespace Morph.DataDrivers.Qlik.CloudDTO
{
    public class QlikAppDescriptorEx
    {
        private QlikItemDescriptor app;
        private QlikSpaceDescriptor space;

        public QlikAppDescriptorEx()
        {
        }

        public QlikItemDescriptor App
        {
            get
            {
                return app;
            }

            set
            {
                app = value;
            }
        }

        public QlikSpaceDescriptor Space
        {
            get
            {
                return space;
            }

            set
            {
                space = value;
            }
        }
    }
}
