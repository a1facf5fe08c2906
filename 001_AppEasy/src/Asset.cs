/*
 * Asset is a tree node that holds a name and a location and raises PropertyChanged when either
 * changes or when its child list is replaced. Save writes the node and all its descendants
 * depth-first as nested Asset elements, and Load rebuilds the same shape from them by recursion.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Linq;
using System.Xml;

namespace AppEasy
{
    // asset definition
    public class Asset : INotifyPropertyChanged
    {
        /// <summary>
        /// Set on creation so a new asset can be searched, saved or loaded without a null check.
        /// Replacing the list raises a Children change and not collection events.
        /// </summary>
        ObservableCollection<Asset> _Children = new ObservableCollection<Asset>();

        // default ctor
        public Asset()
        {
        }

        // ctor to create asset with a name and location
        public Asset( string name, string location )
        {
            this.Name = name;
            this.Location = location;
        }
      
        string _Name;
        public string Name
        {
            get { return this._Name; }
            set { this._Name = value; OnPropertyChanged( new PropertyChangedEventArgs( "Name" ) ); }
        }

        string _Location;
        public string Location
        {
            get { return this._Location; }
            set { this._Location = value; OnPropertyChanged( new PropertyChangedEventArgs( "Location" ) ); }
        }

        public ObservableCollection<Asset> Children
        {
            get { return this._Children; }
            set { this._Children = value; OnPropertyChanged( new PropertyChangedEventArgs( "Children" ) ); }
        }

        /// <summary>
        /// Compares names with C# string equality, which is exact and case-sensitive, and stops at
        /// the first match.
        /// </summary>
        public bool isPresent( string name )
        {
            foreach ( Asset asset in this.Children )
            {
                if ( asset.Name == name )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes only the first match, so with children A, B, A, RemoveChild("A") leaves B, A.
        /// Returning right after Remove matters, because going on with the foreach after the
        /// collection changes would throw.
        /// </summary>
        public bool RemoveChild( string name )
        {
            foreach ( Asset asset in this.Children )
            {
                if ( asset.Name == name )
                {
                    this.Children.Remove( asset );

                    return true;
                }
            }

            return false;
        }
        public void Save( XmlWriter writer )
        {
            writer.WriteStartElement( "Asset" );

            Utility.SaveAttribute( writer, "Name", this.Name );
            Utility.SaveAttribute( writer, "Location", this.Location );

            foreach ( Asset child in this.Children )
            {
                child.Save( writer );
            }

            writer.WriteEndElement();
        }
        /// <summary>
        /// Missing attributes become empty strings. Children are added to the existing list without
        /// clearing it first.
        /// </summary>
        public void Load( XElement element )
        {
            this.Name = Utility.LoadAttribute( element, "Name", "" );
            this.Location = Utility.LoadAttribute( element, "Location", "" );

            // only Asset nodes are read as children
            IEnumerable<XElement> children = element.Elements( "Asset" );

            foreach ( XElement eachElement in children )
            {
                Asset newAsset = new Asset();

                // The child is added before it is loaded, so observers first see it with no name
                // and then see its Name and Location change events.
                this.Children.Add( newAsset );

                newAsset.Load( eachElement );
            }
        }

        //INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged( PropertyChangedEventArgs e )
        {
            if ( this.PropertyChanged != null )
            {
                this.PropertyChanged( this, e );
            }
        }
    }
}
