// Opens the mandatory update's modal dialog, which Escape can't close, and focuses its button.
const refuseEscape = event => event.preventDefault();

export function open(dialog, focus) {
    if (!dialog.open) {
        dialog.addEventListener('cancel', refuseEscape);
        dialog.showModal();
    }
    dialog.querySelector(focus)?.focus();
}

export function close(dialog) {
    dialog.removeEventListener('cancel', refuseEscape);
    if (dialog.open) dialog.close();
}
