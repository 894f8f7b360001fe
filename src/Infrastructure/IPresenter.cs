/*
 * Presenter contract that pairs a WPF view with an NHibernate session factory, shows it plainly or
 * as a dialog, and exposes a Result, a Disposed event and PreNavigateOut.
 */
using System;
using System.Windows;
using NHibernate;

namespace SelriVan.Infrastructure
{
    public interface IPresenter
    {
        DependencyObject View { get; }

        void SetSessionFactory(ISessionFactory theSessionFactory);
        
        void Show();

        object Result { get; }

        NavigationService NavigationService { get; set; }

        event Action Disposed;

        void ShowDialog();

        bool PreNavigateOut();
    }
}
